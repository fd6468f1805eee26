using System;

namespace SelvoNor.Entitlement
{
    public sealed partial record SignedPurchaseEntitlementReceipt
    {
        /// <summary>
        /// True only when the receipt is schema 1 for this Windows account and region, names the
        /// same intent, plan, environment and transaction as <paramref name="status"/>, binds its
        /// source to the transaction, was issued no later than <paramref name="verifiedAt"/> (the
        /// signed lease clock) with a validity window that ends after it starts, and carries a
        /// pinned key's Ed25519 signature over <see cref="CanonicalBytes"/>. Anything else is false.
        /// </summary>
        public bool Verify(
            PurchaseIntentStatus status,
            string accountId,
            string expectedRegion,
            Ed25519LeaseVerifier verifier,
            DateTimeOffset verifiedAt)
        {
            if (status == null || verifier == null) return false;
            if (SchemaVersion != 1
                || string.IsNullOrEmpty(accountId) || AccountId != accountId
                || Region != expectedRegion
                || Platform != "windows"
                || IntentId != status.IntentId
                || PlanId != status.PlanId
                || Environment != status.Environment
                || TransactionId != status.TransactionId
                || !RegionalWooSourceBindsTransaction(Region, SourceId, TransactionId))
                return false;
            if (!CommercialMembershipV2.Time(IssuedAt, out DateTimeOffset issued) || issued > verifiedAt
                || !CommercialMembershipV2.Time(ValidFrom, out DateTimeOffset validFrom)
                || !CommercialMembershipV2.Time(ValidUntil, out DateTimeOffset validUntil)
                || validUntil <= validFrom)
                return false;
            byte[] signature;
            try
            {
                var base64 = Signature.Replace('-', '+').Replace('_', '/');
                signature = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            }
            catch (FormatException) { return false; }
            return verifier.VerifyBytes(CanonicalBytes(), signature, Kid);
        }
    }
}
