/*
 * Defines a signed purchase receipt that JSON binds strictly and that can produce the exact byte
 * sequence covered by its signature. It also checks whether the receipt's grant agrees with signed
 * membership sources. CanonicalBytes writes a fixed tag followed by a compact JSON object of every
 * field except the signature. ConfirmationAgainstSignedSources chooses Active, Scheduled or
 * Unconfirmed from the receipt's start time, then uses Matches or MatchesScheduled, which share
 * MatchesIdentity for the per-source comparison. A small token-response record sits alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SelvoNor.Entitlement
{
    public sealed partial record SignedPurchaseEntitlementReceipt : IEquatable<SignedPurchaseEntitlementReceipt>
    {
        /// <summary>
        /// JsonRequired makes deserialization throw when a property is absent, so the empty-string
        /// defaults only apply to instances built in code.
        /// </summary>
        [JsonRequired, JsonPropertyName("schema_version")]
        public int SchemaVersion { get; init; }
        [JsonRequired, JsonPropertyName("account_id")]
        public string AccountId { get; init; } = "";
        [JsonRequired, JsonPropertyName("region")]
        public string Region { get; init; } = "";
        [JsonRequired, JsonPropertyName("platform")]
        public string Platform { get; init; } = "";
        [JsonRequired, JsonPropertyName("environment")]
        public string Environment { get; init; } = "";
        [JsonRequired, JsonPropertyName("intent_id")]
        public string IntentId { get; init; } = "";
        [JsonRequired, JsonPropertyName("plan_id")]
        public string PlanId { get; init; } = "";
        [JsonRequired, JsonPropertyName("transaction_id")]
        public string TransactionId { get; init; } = "";
        [JsonRequired, JsonPropertyName("issued_at")]
        public string IssuedAt { get; init; } = "";
        [JsonRequired, JsonPropertyName("expires_at")]
        public string ExpiresAt { get; init; } = "";
        [JsonRequired, JsonPropertyName("grant_id")]
        public string GrantId { get; init; } = "";
        [JsonRequired, JsonPropertyName("source")]
        public string Source { get; init; } = "";
        [JsonRequired, JsonPropertyName("source_id")]
        public string SourceId { get; init; } = "";
        [JsonRequired, JsonPropertyName("benefit_code")]
        public string BenefitCode { get; init; } = "";
        [JsonRequired, JsonPropertyName("valid_from")]
        public string ValidFrom { get; init; } = "";
        [JsonRequired, JsonPropertyName("valid_until")]
        public string ValidUntil { get; init; } = "";
        [JsonRequired, JsonPropertyName("kid")]
        public string Kid { get; init; } = "";
        /// <summary>
        /// Signature is the only property that CanonicalBytes leaves out, so the signed bytes never
        /// contain the signature itself.
        /// </summary>
        [JsonRequired, JsonPropertyName("signature")]
        public string Signature { get; init; } = "";

        public byte[] CanonicalBytes()
        {
            using MemoryStream memory = new();
            // The tag ends in a NUL byte and goes before the JSON, so the signed bytes cannot be
            // mistaken for a bare JSON document.
            memory.Write(Encoding.UTF8.GetBytes("PRIRILIA-PURCHASE-RECEIPT-V1\0"));
            using Utf8JsonWriter writer = new(memory, new JsonWriterOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            });
            writer.WriteStartObject();
            // Property order is fixed here and in the array below, so the same values always
            // serialize to the same bytes.
            writer.WriteNumber("schema_version", SchemaVersion);
            (string name, string value)[] fields =
            {
                ("account_id", AccountId),
                ("region", Region),
                ("platform", Platform),
                ("environment", Environment),
                ("intent_id", IntentId),
                ("plan_id", PlanId),
                ("transaction_id", TransactionId),
                ("issued_at", IssuedAt),
                ("expires_at", ExpiresAt),
                ("grant_id", GrantId),
                ("source", Source),
                ("source_id", SourceId),
                ("benefit_code", BenefitCode),
                ("valid_from", ValidFrom),
                ("valid_until", ValidUntil),
                ("kid", Kid),
            };
            foreach ((var name, var value) in fields)
                writer.WriteString(name, value);
            writer.WriteEndObject();
            // The writer buffers its output, and ToArray would miss the JSON if it were not
            // flushed first.
            writer.Flush();
            return memory.ToArray();
        }

        private static bool RegionalWooSourceBindsTransaction(
            string region,
            string sourceId,
            string transactionId)
        {
            // For "cn", a source id such as "cnw:abc:0190a1b2-c3d4-7e5f-8a9b-0c1d2e3f4a5b" needs
            // transaction id "cnwoo_0190a1b2c3d47e5f8a9b0c1d2e3f4a5b". The pattern accepts only
            // lowercase hex and requires version digit 7.
            if (region == "cn")
            {
                var match = Regex.Match(
                    sourceId,
                    "\\Acnw:[a-z0-9][a-z0-9._-]{2,63}:([a-f0-9]{8}-[a-f0-9]{4}-7[a-f0-9]{3}-[89ab][a-f0-9]{3}-[a-f0-9]{12})\\z",
                    RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);
                return match.Success
                    && transactionId == "cnwoo_" + match.Groups[1].Value.Replace("-", string.Empty,
                        StringComparison.Ordinal);
            }
            // For other regions, the source id is checked against a pattern of one to twenty
            // digits with no leading zero. Source id "42" then needs transaction id "woo_42".
            return MembershipPurchaseQuote.Match(sourceId, "[1-9][0-9]{0,19}")
                && transactionId == "woo_" + sourceId;
        }

        public bool Matches(MembershipSourceV2 source, DateTimeOffset now) =>
            source.Active(now) && MatchesIdentity(source);

        /// <summary>
        /// A scheduled match needs a window that lies wholly in the future: start after now, end
        /// after start. Source activity at now is not checked.
        /// </summary>
        public bool MatchesScheduled(MembershipSourceV2 source, DateTimeOffset now) =>
            CommercialMembershipV2.Time(ValidFrom, out DateTimeOffset start) && start > now
            && CommercialMembershipV2.Time(ValidUntil, out DateTimeOffset end) && end > start
            && MatchesIdentity(source);

        public PurchaseCompletionOutcome ConfirmationAgainstSignedSources(
            IEnumerable<MembershipSourceV2> sources,
            DateTimeOffset now)
        {
            // If ValidFrom cannot be parsed, the outcome is Unconfirmed and no source is
            // consulted.
            if (!CommercialMembershipV2.Time(ValidFrom, out DateTimeOffset start))
                return PurchaseCompletionOutcome.Unconfirmed;
            // A start equal to now counts as already started. An empty source list gives
            // Unconfirmed on both branches.
            if (start <= now)
                return sources.Any(source => Matches(source, now))
                    ? PurchaseCompletionOutcome.Active
                    : PurchaseCompletionOutcome.Unconfirmed;
            return sources.Any(source => MatchesScheduled(source, now))
                ? PurchaseCompletionOutcome.Scheduled
                : PurchaseCompletionOutcome.Unconfirmed;
        }

        /// <summary>
        /// Times are parsed before comparing, so DateTimeOffset equality treats the same instant in
        /// different offsets as equal. A "capture.pro" receipt from "woo_order" also accepts a
        /// "hardware" source. Any benefit code other than the ultra one expects tier "pro".
        /// </summary>
        private bool MatchesIdentity(MembershipSourceV2 source) =>
            source.GrantId == GrantId
            && (source.Source == Source || (BenefitCode == "capture.pro" && Source == "woo_order"
                && source.Source == "hardware"))
            && source.SourceId == SourceId
            && source.Tier == (BenefitCode == "membership.ultra.v2" ? "ultra" : "pro")
            && CommercialMembershipV2.Time(source.ValidFrom, out DateTimeOffset activeFrom)
            && CommercialMembershipV2.Time(ValidFrom, out DateTimeOffset validFrom)
            && activeFrom == validFrom
            && CommercialMembershipV2.Time(source.ValidUntil, out DateTimeOffset activeUntil)
            && CommercialMembershipV2.Time(ValidUntil, out DateTimeOffset validUntil)
            && activeUntil == validUntil;
    }

    /// <summary>
    /// ExpiresIn is nullable, so a response that does not give a lifetime still binds.
    /// </summary>
    public sealed record OAuthTokenResponse(string AccessToken, string RefreshToken, string IdToken,
        int? ExpiresIn, string AccountId);
}
