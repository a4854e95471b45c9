/*
 * Creates, stores and finds self-signed RSA certificates as password-protected PFX files in one
 * configured directory. Each public method reads options fresh through GetOptions, so the
 * directory, password, subject and thresholds can change between calls. CreateNewCertificateAsync
 * builds a certificate, writes it as {Subject}-{Thumbprint}.pfx and returns a copy reloaded from
 * that file. The lookup methods load every readable .pfx in the directory with the configured
 * password, keep one match and dispose the rest. IsCertificateRotationNeededAsync builds on
 * GetEncryptionCertificateAsync and treats a missing certificate as needing rotation.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Exceptions;

namespace Gallerel.Libraries.SecretManagement.CertificateStores;

/// <summary>
/// Certificate store for certificates stored in the file system (.pfx).
/// </summary>
public class FileCertificateStore : ICertificateStore
{
    private readonly ILogger<FileCertificateStore> _logger;
    /// <summary>
    /// Read on every call rather than cached, so a configuration reload takes effect at the next
    /// store operation.
    /// </summary>
    private readonly IOptionsMonitor<SecretManagementModel> _optionsMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileCertificateStore"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="optionsMonitor">The options monitor for live configuration updates.</param>
    public FileCertificateStore(ILogger<FileCertificateStore> logger, IOptionsMonitor<SecretManagementModel> optionsMonitor)
    {
        _logger = logger;
        _optionsMonitor = optionsMonitor;
    }

    /// <summary>
    /// Gets the store Id.
    /// </summary>
    public string CertificateStoreId { get => nameof(FileCertificateStore); }

    /// <summary>
    /// Gets a display name.
    /// </summary>
    public string DisplayName { get => "File Certificate Store"; }

    /// <summary>
    /// Creates a new certificate.
    /// </summary>
    /// <param name="certificateCreationData">The certificate creation data.</param>
    /// <returns>
    /// A certificate.
    /// </returns>
    public Task<X509Certificate2> CreateNewCertificateAsync(CertificateCreationData certificateCreationData = null)
    {
        // Directory and password always come from these options, even when the caller passes
        // creation data; only subject, key size and validity days come from
        // certificateCreationContext.
        var options = GetOptions();

        // A null argument falls back to the options object itself, which then supplies Subject,
        // KeySize and CertificateValidityDays.
        var certificateCreationContext = certificateCreationData ?? options;

        // Checked before key generation, so a blank directory fails before any RSA work is done.
        ValidateDirectoryPath(options.DirectoryPath);

        // Disposed when the method returns; the certificate handed back is reloaded from the PFX
        // bytes and does not depend on this key object.
        using var rsa = CreateRsa(certificateCreationContext.KeySize);

        X500DistinguishedName certificateSubject;

        try
        {
            // The subject is parsed as an X.500 name such as "CN=example"; a malformed string
            // throws CryptographicException, which is logged with the raw subject and rethrown.
            certificateSubject = new X500DistinguishedName(certificateCreationContext.Subject);
        }
        catch (CryptographicException ex)
        {
            _logger.LogError(ex, "Invalid certificate subject format: {Subject}.", certificateCreationContext.Subject);
            throw;
        }

        CertificateRequest request;

        try
        {
            // The self-signature uses SHA-256 with PKCS#1 v1.5 padding.
            request = new CertificateRequest(
                certificateSubject,
                rsa,
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
        }
        catch
        {
            throw;
        }

        // Marks the certificate as an end entity rather than a CA, with no path length constraint,
        // and the extension is not critical.
        request.CertificateExtensions.Add(
            new X509BasicConstraintsExtension(false, false, 0, false));

        // Key usage allows only encrypting data and wrapping keys, not signing, which fits a
        // certificate used for encryption.
        request.CertificateExtensions.Add(
            new X509KeyUsageExtension(
                X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment,
                false));

        request.CertificateExtensions.Add(
            new X509EnhancedKeyUsageExtension(
                [
                    new Oid("1.3.6.1.5.5.7.3.1"), // TLS Server Authentication - id_kp_serverAuth
                ],
                false));

        // The start is set one day back, so the certificate is already valid on a machine whose
        // clock lags by up to a day.
        var notBefore = DateTimeOffset.UtcNow.AddDays(-1);

        DateTimeOffset notAfter;

        try
        {
            // AddDays throws ArgumentOutOfRangeException when the result leaves the DateTimeOffset
            // range, for example with int.MaxValue days; that is logged and rethrown.
            notAfter = DateTimeOffset.UtcNow.AddDays(certificateCreationContext.CertificateValidityDays);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            _logger.LogError(ex, "Invalid CertificateValidityDays: {CertificateValidityDays}.", certificateCreationContext.CertificateValidityDays);
            throw;
        }

        X509Certificate2 tempCert;

        try
        {
            tempCert = request.CreateSelfSigned(notBefore, notAfter);
        }
        catch
        {
            throw;
        }

        // The in-memory certificate is disposed at the end of this block; only the instance loaded
        // from disk escapes.
        using (tempCert)
        {
            byte[] pfxBytes;

            try
            {
                // The PFX is encrypted with the configured password, and EnumerateCertificates
                // must later use the same password to read the file back.
                pfxBytes = tempCert.Export(X509ContentType.Pfx, options.Password);
            }
            catch (CryptographicException ex)
            {
                _logger.LogError(ex, "Failed to export certificate to PFX format.");
                throw;
            }

            // Including the thumbprint gives each certificate its own file, so creating a new one
            // leaves older files in place and GetEncryptionCertificateAsync picks among them by
            // NotAfter.
            var filePath = GetCertificateFilePath(certificateCreationContext.Subject, tempCert.Thumbprint, options.DirectoryPath);

            try
            {
                // Creates any missing part of the directory tree and does nothing when it already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllBytes(filePath, pfxBytes);
            }
            catch (Exception ex) when (ex is IOException or
                                       UnauthorizedAccessException or
                                       DirectoryNotFoundException)
            {
                _logger.LogError(ex, "Failed to write certificate to disk at {Path}.", filePath);
                throw;
            }

            X509Certificate2 loaded;
            
            try
            {
                // Reading the file back confirms it is readable with the password; PersistKeySet
                // keeps the imported private key from being removed when the certificate object is
                // disposed.
                loaded = X509CertificateLoader.LoadPkcs12(File.ReadAllBytes(filePath),
                                                          options.Password,
                                                          X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load written PFX from disk at {Path}.", filePath);
                throw;
            }

            _logger.LogInformation(
                "New certificate created and saved to disk: {Subject}, Thumbprint: {Thumbprint}, Path: {Path}",
                certificateCreationContext.Subject,
                loaded.Thumbprint,
                filePath);

            // The work is synchronous and wrapped in a completed task; the caller owns the
            // returned certificate.
            return Task.FromResult(loaded);
        }
    }

    /// <summary>
    /// Gets the encryption certificate to use.
    /// </summary>
    /// <returns>
    /// A certificate.
    /// </returns>
    /// <exception cref="NoCertificateFoundException">Thrown when no certificate is found on disk for the configured subject.</exception>
    public Task<X509Certificate2> GetEncryptionCertificateAsync()
    {
        var options = GetOptions();

        // Files that fail to load with the current password are skipped silently, so after a
        // password change older files no longer count.
        var certs = EnumerateCertificates(options.DirectoryPath, options.Password);

        X509Certificate2 match = null;

        try
        {
            // The subject must equal options.Subject as a string, ignoring case, and the
            // certificate must hold a private key; among several matches the one expiring last
            // wins.
            match = certs
                .Where(c => string.Equals(c.Subject, options.Subject, StringComparison.OrdinalIgnoreCase) &&
                            c.HasPrivateKey)
                .OrderByDescending(c => c.NotAfter)
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to query certificates in directory {Dir}.", options.DirectoryPath);
            throw;
        }

        // Every loaded certificate except the match is disposed here, so only the returned
        // instance stays alive.
        foreach (var c in certs.Where(c => !ReferenceEquals(c, match)))
        {
            c.Dispose();
        }

        // A missing or empty directory also ends here, and IsCertificateRotationNeededAsync turns
        // this exception into a rotation signal.
        if (match == null)
        {
            throw new NoCertificateFoundException(
                $"No certificate found with subject '{options.Subject}' in the directory '{options.DirectoryPath}'.");
        }

        return Task.FromResult(match);
    }

    /// <summary>
    /// Gets a certificate by thumbprint.
    /// </summary>
    /// <param name="thumbprint">The thumbprint of the certificate to retrieve.</param>
    /// <returns>The certificate with the specified thumbprint.</returns>
    public Task<X509Certificate2> GetCertificateByThumbprintAsync(string thumbprint)
    {
        if (thumbprint == null)
        {
            _logger.LogError("Thumbprint cannot be null.");
            throw new ArgumentNullException(nameof(thumbprint), "Thumbprint cannot be null.");
        }

        if (thumbprint.Length == 0)
        {
            _logger.LogError("Thumbprint cannot be empty.");
            throw new ArgumentException("Thumbprint cannot be empty.", nameof(thumbprint));
        }

        var options = GetOptions();

        // Only spaces are removed, so a thumbprint copied as "AB CD EF…" matches, while other
        // separators stay in the string.
        var normalized = thumbprint.Replace(" ", string.Empty);

        var certs = EnumerateCertificates(options.DirectoryPath, options.Password);

        X509Certificate2 match = null;

        try
        {
            // The first match in file enumeration order is taken, and case is ignored, since
            // Thumbprint is uppercase hex.
            match = certs.FirstOrDefault(c => string.Equals(c.Thumbprint, normalized, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to search certificates by thumbprint in {Dir}.", options.DirectoryPath);
            throw;
        }

        foreach (var c in certs.Where(c => !ReferenceEquals(c, match)))
        {
            c.Dispose();
        }

        if (match == null)
        {
            // Not found is reported as ArgumentException here, unlike
            // GetEncryptionCertificateAsync, and the message keeps the thumbprint as the caller
            // passed it.
            throw new ArgumentException($"No certificate found with thumbprint '{thumbprint}' in the directory '{options.DirectoryPath}'.", nameof(thumbprint));
        }

        return Task.FromResult(match);
    }

    /// <summary>
    /// Determines whether certificate rotation is needed.
    /// </summary>
    public async Task<bool> IsCertificateRotationNeededAsync()
    {
        try
        {
            var cert = await GetEncryptionCertificateAsync().ConfigureAwait(false);
            var options = GetOptions();
            // NotAfter is converted to local time by X509Certificate2, so it is brought back to UTC
            // before comparing with UtcNow.
            var daysToExpiration = (cert.NotAfter.ToUniversalTime() - DateTime.UtcNow).TotalDays;
            // With NotAfter 10 days away and a threshold of 30, 10 < 30 gives true; an expired
            // certificate gives a negative day count.
            var rotationNeeded = daysToExpiration < options.ExpirationThresholdDays;

            if (rotationNeeded)
            {
                _logger.LogWarning(
                    "Certificate rotation is needed. Days to expiration: {Days}, Threshold: {Threshold}",
                    daysToExpiration,
                    options.ExpirationThresholdDays);
            }
            else
            {
                _logger.LogDebug(
                    "Certificate rotation not needed. Days to expiration: {Days}, Threshold: {Threshold}",
                    daysToExpiration,
                    options.ExpirationThresholdDays);
            }

            return rotationNeeded;
        }
        catch (NoCertificateFoundException)
        {
            // Only a missing certificate is handled here; other errors, such as a blank directory
            // path, propagate to the caller.
            _logger.LogWarning("No encryption certificate found on disk. Rotation is needed.");
            return true;
        }
    }

    private FileCertificateStoreOptions GetOptions()
    {
        return _optionsMonitor.CurrentValue.CertificateProvider.FileCertificateStore;
    }

    // Build a safe file name: {Subject} + "-" + {Thumbprint} + ".pfx"
    private static string GetCertificateFilePath(string subject, string thumbprint, string directory)
    {
        // Keeps only letters, digits, hyphens and underscores, so "CN=my.app" becomes "CNmyapp".
        var safeSubject = new string(subject.Where(c => char.IsLetterOrDigit(c) || c is '-' or '_').ToArray());

        if (string.IsNullOrWhiteSpace(safeSubject))
        {
            // A subject with no kept characters, such as "=.,", falls back to this name.
            safeSubject = "Certificate";
        }

        return Path.Combine(directory, safeSubject + "-" + thumbprint + ".pfx");
    }

    /// <summary>
    /// Every loadable file is returned undisposed; callers keep the matches they return and
    /// dispose the rest.
    /// </summary>
    private static IEnumerable<X509Certificate2> EnumerateCertificates(string directory, string password)
    {
        if (string.IsNullOrWhiteSpace(directory))
        {
            // A blank path is an error, while a path that does not exist yet yields no
            // certificates.
            throw new ArgumentException("Directory path cannot be null or empty.", nameof(directory));
        }

        if (!Directory.Exists(directory))
        {
            return [];
        }

        // Only the top directory is searched; .pfx files in subfolders are ignored.
        var files = Directory.EnumerateFiles(directory, "*.pfx", SearchOption.TopDirectoryOnly);
        var list = new List<X509Certificate2>();

        foreach (var file in files)
        {
            try
            {
                // Loaded as exportable but without PersistKeySet, unlike the reload after
                // creation.
                var cert = X509CertificateLoader.LoadPkcs12(File.ReadAllBytes(file),
                                                            password,
                                                            X509KeyStorageFlags.Exportable);

                list.Add(cert);
            }
            catch
            {
                // Ignore unreadable or wrong-password files
            }
        }

        // A materialized list lets the callers query it and then dispose the non-matching items
        // over the same instances; a lazy sequence would load fresh objects on the second pass,
        // and the ReferenceEquals check would never skip the match.
        return list;
    }

    private RSA CreateRsa(int keySize)
    {
        try
        {
            // Key sizes the platform rejects raise CryptographicException, which is logged with
            // the size and rethrown.
            return RSA.Create(keySize);
        }
        catch (CryptographicException ex)
        {
            _logger.LogError(ex, "Failed to create RSA key with size {KeySize}.", keySize);
            throw;
        }
    }

    private void ValidateDirectoryPath(string directoryPath)
    {
        // Only blank values are rejected; the directory need not exist yet, because creation makes
        // it before writing.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            _logger.LogError("Directory path cannot be null or empty.");
            throw new ArgumentException("Directory path cannot be null or empty.", nameof(directoryPath));
        }
    }
}
