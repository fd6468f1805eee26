/*
 * Builds a throwaway TLS server identity and runs pairing attempts against it.
 * `PririliaLinkEphemeralServerIdentity` holds a self-signed P-256 certificate and the SHA-256 of
 * its public key, which invitations publish as a pin. `PririliaLinkSecureServerSession` owns that
 * identity and a current one-time secret, all guarded by one lock. It hands the secret to
 * `PririliaLinkSecureTransport.AuthenticateServerAsync` for each connection and carries failure
 * counts across secret rotations, locking pairing once `MaximumFailedAttempts` is reached.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

internal sealed class PririliaLinkEphemeralServerIdentity : IDisposable
{
    private PririliaLinkEphemeralServerIdentity(
        System.Security.Cryptography.X509Certificates.X509Certificate2 certificate,
        byte[] spkiSha256)
    {
        Certificate = certificate;
        SpkiSha256 = spkiSha256;
    }

    internal System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; }
    internal byte[] SpkiSha256 { get; }
    internal string SpkiSha256Hex => PririliaLinkSecurityV2.EncodeHex(SpkiSha256);

    /// <summary>
    /// Makes a certificate that is not a CA, allows only digital signatures, and is valid from one
    /// minute before `nowUtc` to 24 hours after it.
    /// </summary>
    internal static PririliaLinkEphemeralServerIdentity Create(DateTimeOffset nowUtc)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new System.Security.Cryptography.X509Certificates.CertificateRequest(
            "CN=Pririlia Link Ephemeral Session",
            key,
            HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(
            new System.Security.Cryptography.X509Certificates.X509BasicConstraintsExtension(
                certificateAuthority: false,
                hasPathLengthConstraint: false,
                pathLengthConstraint: 0,
                critical: true));
        request.CertificateExtensions.Add(
            new System.Security.Cryptography.X509Certificates.X509KeyUsageExtension(
                System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature,
                critical: true));
        using var generated = request.CreateSelfSigned(
            nowUtc.AddMinutes(-1),
            nowUtc.AddHours(24));
        // `generated` and `key` are disposed when this method returns, so the certificate is
        // exported with its private key and re-imported as an independent object that the identity
        // owns.
        var pkcs12 = generated.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx);
        System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;
        try
        {
            certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                pkcs12,
                password: (string?)null,
                System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
        }
        finally
        {
            // The PFX bytes contain the private key, so they are wiped once the import has copied
            // them, whether or not it succeeded.
            CryptographicOperations.ZeroMemory(pkcs12);
        }

        return new PririliaLinkEphemeralServerIdentity(
            certificate,
            PririliaLinkSecurityV2.ComputeSpkiSha256(certificate));
    }

    /// <summary>
    /// Wipes the pin bytes before releasing the certificate; `SpkiSha256Hex` reads that array, so
    /// it is not meaningful after disposal.
    /// </summary>
    public void Dispose()
    {
        CryptographicOperations.ZeroMemory(SpkiSha256);
        Certificate.Dispose();
    }
}

internal sealed record PririliaLinkAuthenticatedPeer(string Platform, byte[] SessionId);

internal sealed class PririliaLinkSecureServerSession : IDisposable
{
    private readonly Func<DateTimeOffset> _clock;
    private readonly object _gate = new();
    private PririliaLinkOneTimeSecret _secret;
    private string _secretHex;
    /// <summary>
    /// Running total for the whole session, not for a single secret, so rotating to a fresh secret
    /// does not reset the lockout.
    /// </summary>
    private int _failedAttempts;
    private bool _disposed;

    internal PririliaLinkSecureServerSession(Func<DateTimeOffset>? clock = null)
    {
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        Identity = PririliaLinkEphemeralServerIdentity.Create(_clock());
        (_secret, _secretHex) = CreateSecret(_clock());
    }

    internal PririliaLinkEphemeralServerIdentity Identity { get; }

    /// <summary>
    /// Fails once the session is locked. A secret that has expired, been consumed or locked out is
    /// replaced before the invitation is built, so the caller always receives a secret that is live
    /// at that moment.
    /// </summary>
    internal PririliaLinkSecureInvitation CreateInvitation(string host, int port)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_failedAttempts >= PririliaLinkSecurityV2.MaximumFailedAttempts)
            {
                throw new AuthenticationException("Protocol 2 pairing is locked for this sharing session.");
            }

            if (!_secret.IsAvailable(_clock()))
            {
                RotateSecretLocked();
            }

            return new PririliaLinkSecureInvitation(
                host,
                port,
                _secretHex,
                Identity.SpkiSha256Hex,
                _secret.ExpiresAtUtc);
        }
    }

    /// <summary>
    /// Takes a snapshot of the current secret under the lock, then runs the handshake outside the
    /// lock so other connections and invitations are not blocked while it awaits.
    /// </summary>
    internal async Task<(SslStream Stream, PririliaLinkAuthenticatedPeer Peer)> AuthenticateAsync(
        Stream transport,
        CancellationToken cancellationToken)
    {
        PririliaLinkOneTimeSecret secret;
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_failedAttempts >= PririliaLinkSecurityV2.MaximumFailedAttempts)
            {
                throw new AuthenticationException("Protocol 2 pairing is locked for this sharing session.");
            }

            secret = _secret;
        }

        int failureBase;
        lock (_gate)
        {
            // Failures already counted on this secret are subtracted so they are not counted
            // twice; for example, session 3 and secret 1 give a base of 2.
            failureBase = Math.Max(0, _failedAttempts - secret.FailedAttempts);
        }

        (SslStream Stream, PririliaLinkAuthenticatedPeer Peer) authenticated;
        try
        {
            authenticated = await PririliaLinkSecureTransport.AuthenticateServerAsync(
                transport,
                Identity,
                secret,
                _clock,
                cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // Only failures that the secret itself recorded are merged. If the attempt failed
            // before any proof was checked, the count stays 0 and the session total is unchanged.
            var declaredFailures = secret.FailedAttempts;
            if (declaredFailures > 0)
            {
                lock (_gate)
                {
                    // Continuing that example, if the secret now shows 2, the session becomes
                    // max(3, 2+2)=4, capped at 5.
                    _failedAttempts = Math.Min(
                        PririliaLinkSecurityV2.MaximumFailedAttempts,
                        Math.Max(_failedAttempts, failureBase + declaredFailures));
                }
            }

            throw;
        }

        lock (_gate)
        {
            // Another call may already have rotated the secret, for example an invitation after
            // expiry, so rotation happens only if the consumed secret is still the current one.
            if (!_disposed && ReferenceEquals(secret, _secret))
            {
                RotateSecretLocked();
            }
        }

        return authenticated;
    }

    /// <summary>
    /// Callers must hold `_gate`.
    /// </summary>
    private void RotateSecretLocked()
    {
        _secret.Dispose();
        (_secret, _secretHex) = CreateSecret(_clock());
    }

    private static (PririliaLinkOneTimeSecret Secret, string Hex) CreateSecret(DateTimeOffset nowUtc)
    {
        // The secret constructor copies these bytes, so the local buffer can be wiped afterwards;
        // the hex string kept for invitations is immutable and cannot be wiped.
        var bytes = RandomNumberGenerator.GetBytes(PririliaLinkSecurityV2.PairingSecretLength);
        try
        {
            return (
                new PririliaLinkOneTimeSecret(
                    bytes,
                    nowUtc.Add(PririliaLinkSecurityV2.UnusedSecretTtl)),
                PririliaLinkSecurityV2.EncodeHex(bytes));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(bytes);
        }
    }

    /// <summary>
    /// Safe to call more than once; later calls return immediately.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _secret.Dispose();
            _secretHex = "";
            Identity.Dispose();
        }
    }
}
