/*
 * Immutable point and rectangle values; a rectangle derives its right and bottom edges and its
 * center from its origin and size.
 */
namespace SelvoNor.CoreLogic {
    public readonly record struct GuidePoint(double X, double Y);
    public readonly record struct GuideRect(double X, double Y, double Width, double Height) {
        public double Right => X + Width; public double Bottom => Y + Height;
        public double MidX => X + Width / 2; public double MidY => Y + Height / 2;
    }
}
