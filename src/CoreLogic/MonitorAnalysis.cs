/*
 * Builds monitor scope data from a small packed-RGB frame in one pass: a 64-bin luma histogram, a
 * 64x64 waveform, three stacked 64x64 RGB parade planes, a 64x64 vectorscope, and a per-pixel
 * overlay mask for zebra and peaking.
 */
namespace SelvoNor.CoreLogic;

public sealed record MonitorAnalysis(int Width, int Height, int[] Histogram, int[] Waveform, int[] Parade, int[] Vectorscope, uint[] Mask)
{
    /// <summary>
    /// Uses Rec. 709 weights scaled by 10000, with +5000 rounding to nearest; white 0xFFFFFF gives
    /// (10000*255+5000)/10000 = 255.
    /// </summary>
    public static int Luma(uint p) => (int)((2126u * ((p >> 16) & 255) + 7152u * ((p >> 8) & 255) + 722u * (p & 255) + 5000) / 10000);

    public static MonitorAnalysis? Analyze(uint[] pixels, int w, int h, bool zebra, int threshold = 230, bool peaking = false, int edge = 40)
    {
        // Bad input returns null instead of throwing.
        if (w < 1 || w > 256 || h < 1 || h > 144 || pixels.Length != w * h || threshold < 0 || threshold > 255 || edge < 1 || edge > 255) return null;
        var hist = new int[64]; var wave = new int[4096]; var parade = new int[3 * 4096]; var vector = new int[4096]; var mask = new uint[w * h];
        var luma = System.Array.ConvertAll(pixels, Luma);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
        {
            // Maps x onto 64 columns; with w=256, x=255 gives 63.
            int i = y * w + x, col = x * 64 / w, y0 = luma[i];
            uint p = pixels[i]; int[] c = [(int)((p >> 16) & 255), (int)((p >> 8) & 255), (int)(p & 255)];
            // Rows are flipped, so bright values land in row 0.
            hist[y0 / 4]++; wave[(63 - y0 / 4) * 64 + col]++;
            for (int c1 = 0; c1 < 3; c1++) parade[c1 * 4096 + (63 - c[c1] / 4) * 64 + col]++;
            // Chroma uses the BT.709 divisors 1.8556 and 1.5748, centred on 128.
            int cb = System.Math.Clamp(128 + ((c[2] - y0) * 10000 / 18556), 0, 255), cr = System.Math.Clamp(128 + ((c[0] - y0) * 10000 / 15748), 0, 255);
            vector[(63 - cr / 4) * 64 + cb / 4]++;
            if (zebra && y0 >= threshold && ((x + y) % 12) < 6) mask[i] = 0xB4FFD600u;
            // Peaking overwrites any zebra mark and skips border pixels.
            if (peaking && x > 0 && x < w - 1 && y > 0 && y < h - 1 && System.Math.Max(System.Math.Abs(luma[i + 1] - luma[i - 1]), System.Math.Abs(luma[i + w] - luma[i - w])) >= edge) mask[i] = 0xD0FF3040u;
        }
        return new MonitorAnalysis(w, h, hist, wave, parade, vector, mask);
    }
}
