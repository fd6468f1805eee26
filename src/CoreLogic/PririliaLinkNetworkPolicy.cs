/*
 * Checks whether an IPv4 address is private or link-local (169.254), and builds on that check to
 * compute a subnet's directed broadcast, test whether two hosts share a subnet, and rank local
 * addresses by preference. IPv6 addresses never pass, so every other method rejects them.
 */
using System;
using System.Net;

namespace SelvoNor.CoreLogic
{
    /// <summary>Conservative local-network eligibility and address scoring.</summary>
    public static class PririliaLinkNetworkPolicy
    {
        /// <summary>
        /// Only 4-byte addresses qualify: 10/8, 172.16/12, 192.168/16 or link-local 169.254/16.
        /// </summary>
        public static bool IsUsablePrivateIPv4(IPAddress address)
        {
            ArgumentNullException.ThrowIfNull(address);
            var b = address.GetAddressBytes();
            return b.Length == 4 && (b[0] == 10 ||
                (b[0] == 172 && b[1] >= 16 && b[1] <= 31) ||
                (b[0] == 192 && b[1] == 168) ||
                (b[0] == 169 && b[1] == 254));
        }

        public static IPAddress? DirectedBroadcast(IPAddress address, IPAddress mask)
        {
            ArgumentNullException.ThrowIfNull(address);
            ArgumentNullException.ThrowIfNull(mask);
            var a = address.GetAddressBytes();
            var m = mask.GetAddressBytes();
            if (a.Length != 4 || m.Length != 4 || !IsUsablePrivateIPv4(address)) return null;
            var result = new byte[4];
            for (var i = 0; i < 4; ++i) result[i] = (byte)(a[i] | ~m[i]);
            return new IPAddress(result);
        }

        /// <summary>True only when both endpoints are usable private IPv4 in the same contiguous,
        /// non-zero IPv4 mask. A hostile zero mask cannot pass.</summary>
        public static bool IsSamePrivateIPv4Subnet(IPAddress remoteAddress, IPAddress localAddress, IPAddress subnetMask)
        {
            ArgumentNullException.ThrowIfNull(remoteAddress);
            ArgumentNullException.ThrowIfNull(localAddress);
            ArgumentNullException.ThrowIfNull(subnetMask);
            if (!IsUsablePrivateIPv4(remoteAddress) || !IsUsablePrivateIPv4(localAddress)) return false;
            var remote = remoteAddress.GetAddressBytes();
            var local = localAddress.GetAddressBytes();
            var mask = subnetMask.GetAddressBytes();
            if (mask.Length != 4) return false;
            var m = (uint)mask[0] << 24 | (uint)mask[1] << 16 |
                    (uint)mask[2] << 8 | mask[3];
            // Needed because a zero mask would slip past the next check: ~0 + 1 wraps to 0, so the
            // AND is 0.
            if (m == 0) return false;
            // Ones must be a contiguous high-order prefix.
            if ((~m & (~m + 1u)) != 0) return false;
            for (int i = 0; i < 4; ++i)
                if ((remote[i] & mask[i]) != (local[i] & mask[i])) return false;
            return true;
        }

        /// <summary>
        /// Lower sorts first: 192.168 ranks 0, other private 10, link-local 20, plus 100 without a
        /// default gateway, so 169.254.x.x without a gateway scores 120; unusable addresses score
        /// int.MaxValue.
        /// </summary>
        public static int AddressPreference(IPAddress address, bool hasDefaultGateway)
        {
            if (!IsUsablePrivateIPv4(address)) return int.MaxValue;
            var b = address.GetAddressBytes();
            var rank = b[0] == 192 && b[1] == 168 ? 0 :
                (b[0] == 169 && b[1] == 254 ? 20 : 10);
            return (hasDefaultGateway ? 0 : 100) + rank;
        }
    }
}
