/*
 * Creates, stores and looks up RSA certificates in a Windows X509 store whose location and name
 * come from the currently configured options. Creation builds a self-signed certificate from a
 * subject, key size and validity period. It round-trips that certificate through PFX so the key
 * persists, then adds the reloaded copy to the store opened read-write. Lookups open the same
 * store read-only, read its certificates once, pick a match by thumbprint or by subject with a
 * private key, and dispose the other certificates they read. Rotation is judged by looking up the
 * encryption certificate and comparing its remaining lifetime with a configured threshold. The
 * task-returning methods do their work synchronously and return already completed tasks, and
 * expected exceptions from each step are logged with context and rethrown unchanged.
 */
namespace Gallerel.Libraries.SecretManagement.CertificateStores
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Versioning;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;

    using Gallerel.Libraries.SecretManagement.Abstractions;
    using Gallerel.Libraries.SecretManagement.Configuration;
    using Gallerel.Libraries.SecretManagement.Exceptions;

    /// <summary>
    /// Windows Certificate Store implementation for certificate retrieval
    /// </summary>
    public class WindowsCertificateStore : ICertificateStore
    {
        private readonly ILogger<WindowsCertificateStore> _logger;
        /// <summary>
        /// Options are read through CurrentValue on every call rather than cached, so a
        /// configuration reload changes the store, subject and thresholds that the next operation
        /// uses.
        /// </summary>
        private readonly IOptionsMonitor<SecretManagementModel> _optionsMonitor;

        /// <summary>
        /// Gets the unique identifier for the certificate store provider
        /// </summary>
        public string CertificateStoreId => nameof(WindowsCertificateStore);

        /// <summary>
        /// Gets the human-readable display name for the certificate store provider
        /// </summary>
        public string DisplayName => "Windows Certificate Store";

        /// <summary>
        /// Initializes a new instance of the WindowsCertificateStore class
        /// </summary>
        /// <param name="logger">The logger instance</param>
        /// <param name="optionsMonitor">The secret management options monitor</param>
        public WindowsCertificateStore(ILogger<WindowsCertificateStore> logger, IOptionsMonitor<SecretManagementModel> optionsMonitor)
        {
            _logger = logger;
            _optionsMonitor = optionsMonitor;
        }

        /// <inheritdoc />
        public Task<X509Certificate2> CreateNewCertificateAsync(CertificateCreationData? certificateCreationData = null)
        {
            // A null argument falls back to the configured store options, so the subject, key size
            // and validity days then all come from configuration.
            certificateCreationData ??= _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

            // Create new certificate for encryption
            using var rsa = this.CreateRSA(certificateCreationData.KeySize);

            // The subject string must parse as an X500 distinguished name such as CN=name; a parse
            // failure is logged with the raw subject and rethrown.
            X500DistinguishedName subjectName;
            try
            {
                subjectName = new X500DistinguishedName(certificateCreationData.Subject);
            }
            catch (CryptographicException ex)
            {
                this._logger.LogError(ex, "Invalid certificate subject format: {Subject}. Ensure the subject is a valid X500 distinguished name.", certificateCreationData.Subject);
                throw;
            }

            CertificateRequest request;
            try
            {
                // The request signs with SHA-256 and PKCS#1 v1.5 padding using the new key, and
                // because the certificate is self-signed that key pair becomes the certificate's
                // own key.
                request = new CertificateRequest(
                    subjectName,
                    rsa,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);
            }
            catch (ArgumentNullException ex)
            {
                this._logger.LogError(ex, "CertificateRequest cannot be created with a null or empty subject name. SubjectName: {SubjectName}", certificateCreationData.Subject);
                throw;
            }
            catch (ArgumentException ex)
            {
                _logger.LogError(ex, "Invalid arguments provided to CertificateRequest. SubjectName: {SubjectName}, KeySize: {KeySize}", certificateCreationData.Subject, certificateCreationData.KeySize);
                throw;
            }

            // Configure certificate for data encryption
            request.CertificateExtensions.Add(
                new X509BasicConstraintsExtension(false, false, 0, false));

            // Together with the preceding basic-constraints extension, which marks the certificate
            // as not a certificate authority, key usage allows only data and key encipherment; all
            // three extensions are marked non-critical.
            request.CertificateExtensions.Add(
                new X509KeyUsageExtension(
                    X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment,
                    false));

            // One extended key usage OID is added, also non-critical.
            request.CertificateExtensions.Add(
                new X509EnhancedKeyUsageExtension(
                    new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") },
                    false));

            // Backdating the start by one day makes the certificate valid at once, even on a host
            // whose clock lags the creating host's.
            var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
            
            DateTimeOffset notAfter;
            try
            {
                // Validity is counted from now, so with CertificateValidityDays 365 the span runs
                // from one day ago to 365 days ahead, 366 days in all. AddDays throws only when
                // the sum leaves the DateTimeOffset range. A value of -2 or less puts notAfter
                // before notBefore, which CreateSelfSigned rejects with ArgumentException.
                notAfter = DateTimeOffset.UtcNow.AddDays(certificateCreationData.CertificateValidityDays);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                _logger.LogError(ex, "Invalid CertificateValidityDays: {CertificateValidityDays}. Ensure it is a positive number and not too far in the future.", certificateCreationData.CertificateValidityDays);
                throw;
            }

            X509Certificate2 certificate;
            try
            {
                // CreateSelfSigned returns a certificate linked to the in-memory RSA key. That
                // instance is disposed at the end of the using block below, and only a reloaded
                // copy leaves the method.
                certificate = request.CreateSelfSigned(notBefore, notAfter);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                _logger.LogError(ex, "Failed to create self-signed certificate. Ensure the validity period is valid and not too far in the future. NotBefore: {NotBefore}, NotAfter: {NotAfter}", notBefore, notAfter);
                throw;
            }
            catch (ArgumentException ex)
            {
                _logger.LogError(ex, "Failed to create self-signed certificate. Ensure the NotBefore and NotAfter dates are valid. NotBefore: {NotBefore}, NotAfter: {NotAfter}", notBefore, notAfter);
                throw;
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogError(ex, "Failed to create self-signed certificate. Ensure the RSA key is valid and not disposed. KeySize: {KeySize}", certificateCreationData.KeySize);
                throw;
            }
            catch (CryptographicException ex)
            {
                _logger.LogError(ex, "Failed to create self-signed certificate. Ensure the X500 distinguished name is valid. SubjectName: {SubjectName}", certificateCreationData.Subject);
                throw;
            }

            // Save certificate to Windows Certificate Store
            using (certificate)
            {
                byte[] certData;
                try
                {
                    // Exporting to PFX with no password carries the private key along, and the
                    // export fails if the key cannot be exported.
                    certData = certificate.Export(X509ContentType.Pfx);
                }
                catch (CryptographicException ex)
                {
                    _logger.LogError(ex, "Failed to export the certificate to PFX format. Ensure the certificate is valid and has a private key.");
                    throw;
                }
                
                // The store location is resolved before loading because it decides the key storage
                // flags used next.
                var storeLocation = this.GetStoreLocation();

                X509Certificate2 certificateToStore;
                try
                {
                    // Reloading the PFX with PersistKeySet puts the private key in a persisted key
                    // container, so the certificate added to the store keeps a usable private key
                    // after this process ends. MachineKeySet places the key with the machine when
                    // the store is LocalMachine, and Exportable lets the key be exported again
                    // later.
                    certificateToStore = X509CertificateLoader.LoadPkcs12(
                        certData,
                        password: null,
                        keyStorageFlags: X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet
                            | (storeLocation == StoreLocation.LocalMachine ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.DefaultKeySet));
                }
                catch (ArgumentNullException ex)
                {
                    _logger.LogError(ex, "PFX data cannot be null or empty. Ensure the certificate was created successfully and has a private key.");
                    throw;
                }
                catch (ArgumentException ex)
                {
                    _logger.LogError(ex, "Failed to load the PFX data into an X509Certificate2 instance. Ensure the PFX data is valid and contains a private key.");
                    throw;
                }
                catch (Pkcs12LoadLimitExceededException ex)
                {
                    _logger.LogError(ex, "Failed to load PFX data due to size or count limits being exceeded. The PFX file may contain too many certificates or be too large. KeySize: {KeySize}, Subject: {Subject}", 
                        certificateCreationData.KeySize, certificateCreationData.Subject);
                    throw;
                }
                catch (CryptographicException ex)
                {
                    _logger.LogError(ex, "Failed to load the PFX data into an X509Certificate2 instance. Ensure the PFX data is valid and contains a private key.");
                    throw;
                }
                catch (PlatformNotSupportedException ex)
                {
                    _logger.LogError(ex, "Failed to load the PFX data into an X509Certificate2 instance. This may be due to platform limitations or unsupported features.");
                    throw;
                }
                
                var storeName = this.GetStoreName();
                
                // Disposing the store at the end of the block closes it, while the certificate
                // added to it stays in the store.
                using var store = this.CreateX509Store(storeLocation, storeName);

                // ReadWrite access is needed for the Add call below.
                this.OpenStore(store, OpenFlags.ReadWrite);

                try
                {
                    store.Add(certificateToStore);

                }
                catch (ArgumentNullException ex)
                {
                    _logger.LogError(ex, "Certificate cannot be null or empty. Ensure the certificate was created successfully and has a private key.");
                    throw;
                }
                catch (CryptographicException ex)
                {
                    _logger.LogError(ex, "Failed to add the certificate to the store. Ensure the certificate is valid and has a private key.");
                    throw;
                }
                
                _logger.LogInformation("New certificate created and added to the Windows Certificate Store: {SubjectName}, Thumbprint: {Thumbprint}, ValidityDays: {ValidityDays}", 
                    certificateCreationData.Subject, 
                    certificateToStore.Thumbprint, 
                    certificateCreationData.CertificateValidityDays);

                // The caller receives the reloaded certificate and owns it; the RSA key and the
                // original self-signed instance are disposed when the method exits.
                return Task.FromResult(certificateToStore);
            }
        }

        /// <inheritdoc />
        public Task<X509Certificate2> GetCertificateByThumbprintAsync(string thumbprint)
        {
            // These options are read only for log and exception text; the store itself is resolved
            // by GetStoreLocation and GetStoreName.
            var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;
            
            if (thumbprint == null)
            {
                this._logger.LogError("Thumbprint cannot be null. Please provide a valid thumbprint.");
                
                throw new ArgumentNullException(nameof(thumbprint), "Thumbprint cannot be null.");
            }
            
            // Only null and the empty string are rejected here. A thumbprint made only of spaces
            // passes, and once its spaces are removed below it matches no certificate and ends in
            // the not-found exception.
            if (thumbprint == string.Empty)
            {
                this._logger.LogError("Thumbprint cannot be empty. Please provide a valid thumbprint.");
                
                throw new ArgumentException("Thumbprint cannot be empty.", nameof(thumbprint));
            }

            var storeLocation = this.GetStoreLocation();
            var storeName = this.GetStoreName();
            
            using var store = this.CreateX509Store(storeLocation, storeName);

            this.OpenStore(store, OpenFlags.ReadOnly);

            // The store's certificate collection is read once, so the search and DisposeAllExcept
            // below walk the same objects and the reference test in DisposeAllExcept can spare the
            // match.
            var certificates = this.GetAllCertificatesFromTheStore(store);
            
            X509Certificate2 certificate;
            try
            {
                // Spaces are stripped and case is ignored, so "ab cd 12" matches a stored
                // thumbprint "ABCD12"; the first match in store order wins.
                certificate = certificates
                .FirstOrDefault(c => string.Equals(c.Thumbprint, thumbprint?.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
            }
            catch (ArgumentNullException ex)
            {
                this._logger.LogError(ex, "Thumbprint cannot be null or empty. Please provide a valid thumbprint.");
                
                throw;
            }
            catch (ArgumentException ex)
            {
                _logger.LogError(ex, "Thumbprint cannot be null or empty. Please provide a valid thumbprint.");
                
                throw;
            }

            // Every certificate read from the store except the one returned is disposed before the
            // not-found check; when nothing matched, all of them are disposed.
            DisposeAllExcept(certificates, certificate);

            if (certificate is null)
            {
                _logger.LogWarning("No certificate found with thumbprint: {Thumbprint}. StoreLocation: {StoreLocation}, StoreName: {StoreName}", thumbprint, certificateStorageOptions.StoreLocation, certificateStorageOptions.StoreName);
                
                // Here absence is reported as ArgumentException, whereas the subject lookup throws
                // NoCertificateFoundException.
                throw new ArgumentException($"No certificate found with thumbprint '{thumbprint}' in the store '{certificateStorageOptions.StoreName}' at location '{certificateStorageOptions.StoreLocation}'.", nameof(thumbprint));
            }

            _logger.LogDebug("Retrieved certificate by thumbprint: {Thumbprint}, StoreLocation: {StoreLocation}, StoreName: {StoreName}", 
                thumbprint, certificateStorageOptions.StoreLocation, certificateStorageOptions.StoreName);

            // The returned certificate is the only one left undisposed, so disposing it falls to
            // the caller.
            return Task.FromResult(certificate);
        }

        /// <inheritdoc />
        public Task<X509Certificate2?> GetEncryptionCertificateAsync()
        {
            // Passes null so that the overload below takes every setting from the current
            // configuration.
            return this.GetEncryptionCertificateAsync(null);
        }

        /// <inheritdoc />
        public Task<X509Certificate2?> GetEncryptionCertificateAsync(WindowsCertificateStoreOptions? options = null)
        {
            // Only Subject and the logged names come from this argument; the store location and
            // name are always taken from the current configuration.
            options ??= this._optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

            var storeLocation = this.GetStoreLocation();
            var storeName = this.GetStoreName();

            using var store = this.CreateX509Store(storeLocation, storeName);

            this.OpenStore(store, OpenFlags.ReadOnly);

            var certificates = this.GetAllCertificatesFromTheStore(store);

            X509Certificate2 certificate;
            try
            {
                // Sorting by NotAfter in descending order makes the match the latest-expiring one:
                // with two matching certificates expiring in 5 and 300 days, the 300-day one is
                // returned. The subject must equal the certificate's full formatted distinguished
                // name apart from case, and certificates without a private key are skipped.
                certificate = certificates
                .OrderByDescending(c => c.NotAfter)
                .FirstOrDefault(c => string.Equals(c.Subject, options.Subject, StringComparison.OrdinalIgnoreCase)
                                     // We also check for private key presence in certificates list since destination may not have private key in their certificate stores
                    && c.HasPrivateKey
                    );
            }
            catch (ArgumentNullException ex)
            {
                _logger.LogError(ex, "Failed to search for certificate with subject: {Subject} in store. StoreLocation: {StoreLocation}, StoreName: {StoreName}", 
                    options.Subject, options.StoreLocation, options.StoreName);
               
                throw;
            }

            // As in the thumbprint lookup, all other certificates read from the store are
            // disposed, and all of them are disposed when none matched.
            DisposeAllExcept(certificates, certificate);

            if (certificate is null)
            {
                _logger.LogWarning("No certificate found with subject: {Subject} in store. StoreLocation: {StoreLocation}, StoreName: {StoreName}", 
                    options.Subject, options.StoreLocation, options.StoreName);

                // IsCertificateRotationNeededAsync catches this exception type and turns it into a
                // rotation-needed result.
                throw new NoCertificateFoundException($"No certificate found with subject '{options.Subject}' in the store '{options.StoreName}' at location '{options.StoreLocation}'.");
            }

            _logger.LogDebug("Retrieved encryption certificate from Windows Certificate Store. SubjectName: {SubjectName}, StoreLocation: {StoreLocation}, StoreName: {StoreName}", 
                options.Subject, options.StoreLocation, options.StoreName);
                   
            // The null-forgiving operator only adapts the task type to the nullable signature;
            // past the check above, certificate is non-null.
            return Task.FromResult(certificate)!;
        }

        /// <inheritdoc />
        public async Task<bool> IsCertificateRotationNeededAsync()
        {
            X509Certificate2? encryptionCertificate;
            try
            {
                // Only the not-found case is turned into a result; any other failure in the
                // lookup, such as an unparsable store name, propagates to the caller.
                encryptionCertificate = await this.GetEncryptionCertificateAsync().ConfigureAwait(false);
            }
            catch (NoCertificateFoundException)
            {
                this._logger.LogWarning("No encryption certificate found in the Windows Certificate Store. Rotation is needed.");
             
                return true;
            }
            
            // Remaining lifetime in fractional days, measured in UTC; an expired certificate gives
            // a negative value.
            double daysToExpiration = (encryptionCertificate!.NotAfter.ToUniversalTime() - System.DateTime.UtcNow).TotalDays;

            var certStoreOptions = this._optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;
            
            // The comparison is strictly less than: with ExpirationThresholdDays 30, 29.5 days
            // left needs rotation, while 30.0 days left does not.
            var rotaitionNeeded = daysToExpiration < certStoreOptions.ExpirationThresholdDays;

            if (rotaitionNeeded)
            {
                _logger.LogWarning(
                    "Certificate rotation is needed. Days to expiration: {DaysToExpiration}, Expiration Threshold: {ExpirationThresholdDays}",
                    daysToExpiration,
                    certStoreOptions.ExpirationThresholdDays);   
            }
            else
            {
                _logger.LogDebug(
                    "Certificate rotation is not needed. Days to expiration: {DaysToExpiration}, Expiration Threshold: {ExpirationThresholdDays}",
                    daysToExpiration,
                    certStoreOptions.ExpirationThresholdDays);   
            }
           
            return rotaitionNeeded;
        }

        #region Private Methods
        /// <summary>
        /// Creates the key pair for a new certificate. RSA.Create rejects sizes the platform does
        /// not support with CryptographicException, and the caller owns and disposes the key.
        /// </summary>
        private RSA CreateRSA(int keySize)
        {
            RSA rsa;
            try
            {
                rsa = RSA.Create(keySize);
            }
            catch (CryptographicException ex)
            {
                _logger.LogError(ex, "Failed to create RSA key with size {KeySize}. Ensure the key size is valid and supported by the system.", keySize);
                throw;
            }

            return rsa;
        }

        /// <summary>
        /// Builds the store handle without opening it; the error log reports the configured strings
        /// rather than the parsed enum values.
        /// </summary>
        private X509Store CreateX509Store(StoreLocation storeLocation, StoreName storeName)
        {
            X509Store store;
            try
            {
                store = new X509Store(storeName, storeLocation);
            }
            catch (ArgumentException ex)
            {
                var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

                _logger.LogError(ex, "Failed to initialize the X509Store. StoreLocation: {StoreLocation}, StoreName: {StoreName}. Ensure the store exists and you have permission to access it.", 
                    certificateStorageOptions.StoreLocation, 
                    certificateStorageOptions.StoreName);

                throw;
            }

            return store;
        }

        /// <summary>
        /// Reads store.Certificates once and wraps it in a lazy cast, so each enumeration of the
        /// result walks that one collection.
        /// </summary>
        private IEnumerable<X509Certificate2> GetAllCertificatesFromTheStore(X509Store store)
        {
            IEnumerable<X509Certificate2> certificates;
            try
            {
                certificates = store.Certificates
                .Cast<X509Certificate2>();
            }
            catch (ArgumentNullException ex)
            {
                var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

                _logger.LogError(ex, "Failed to retrieve certificates from the store. StoreLocation: {StoreLocation}, StoreName: {StoreName}. Ensure the store is opened correctly.", 
                    certificateStorageOptions.StoreLocation, 
                    certificateStorageOptions.StoreName);

                throw;
            }
            catch (InvalidCastException ex)
            {
                var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

                _logger.LogError(ex, "Failed to cast certificates from the store. StoreLocation: {StoreLocation}, StoreName: {StoreName}. Ensure the store contains valid X509Certificate2 objects.", 
                    certificateStorageOptions.StoreLocation, 
                    certificateStorageOptions.StoreName);

                throw;
            }

            return certificates;
        }
 
        /// <summary>
        /// Disposes each certificate that is not the same object as keep, and a null keep disposes
        /// them all. Reference identity is used rather than thumbprint equality, so only the exact
        /// instance being returned survives.
        /// </summary>
        private static void DisposeAllExcept(IEnumerable<X509Certificate2> certificates, X509Certificate2? keep)
        {
            foreach (var c in certificates)
            {
                if (!ReferenceEquals(c, keep))
                {
                    c.Dispose();
                }
            }
        }

        /// <summary>
        /// Parses the configured location on each call. Enum.Parse is case-sensitive here, so
        /// "localmachine" fails with ArgumentException while "LocalMachine" gives
        /// StoreLocation.LocalMachine.
        /// </summary>
        private StoreLocation GetStoreLocation()
        {
            var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

            StoreLocation storeLocation;
            try
            {
                storeLocation = Enum.Parse<StoreLocation>(certificateStorageOptions.StoreLocation);   
            }
            catch (ArgumentNullException ex)
            {
                _logger.LogError(ex, "StoreLocation cannot be null. Please specify 'CurrentUser' or 'LocalMachine'.");
                throw;
            }
            catch (ArgumentException ex)
            {
                _logger.LogError(ex, "Invalid StoreLocation specified: {StoreLocation}. Valid values are 'CurrentUser' or 'LocalMachine'.", certificateStorageOptions.StoreLocation);
                throw;
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogError(ex, "Failed to parse StoreLocation: {StoreLocation}. Valid values are 'CurrentUser' or 'LocalMachine'.", certificateStorageOptions.StoreLocation);
                throw;
            }

            return storeLocation;
        }

        /// <summary>
        /// Follows the same parsing rules as GetStoreLocation: "My" gives StoreName.My, a misspelt
        /// or differently cased name throws ArgumentException, and a null name throws
        /// ArgumentNullException.
        /// </summary>
        private StoreName GetStoreName()
        {
            var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;

            StoreName storeName;
            try
            {
                storeName = Enum.Parse<StoreName>(certificateStorageOptions.StoreName);
            }
            catch (ArgumentNullException ex)
            {
                this._logger.LogError(ex, "StoreName cannot be null. Please specify a valid store name.");
                
                throw;
            }
            catch (ArgumentException ex)
            {
                _logger.LogError(ex, "Invalid StoreName specified: {StoreName}. Valid values include 'My', 'Root', 'CA', etc.", certificateStorageOptions.StoreName);
                throw;
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogError(ex, "Failed to parse StoreName: {StoreName}. Valid values include 'My', 'Root', 'CA', etc.", certificateStorageOptions.StoreName);
                throw;
            }
            return storeName;
        }

        /// <summary>
        /// Opens the given store with the requested access; errors are logged with the configured
        /// names and rethrown unchanged.
        /// </summary>
        private void OpenStore(X509Store store, OpenFlags openFlags)
        {
            try
            {
                store.Open(openFlags);
            }
            catch (ArgumentException ex)
            {
                var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;
                
                _logger.LogError(ex, "Failed to open the certificate store. StoreLocation: {StoreLocation}, StoreName: {StoreName}. Ensure the store exists and you have permission to access it.", 
                    certificateStorageOptions.StoreLocation, 
                    certificateStorageOptions.StoreName);
                
                throw;
            }
            catch (System.Security.SecurityException ex)
            {
                var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;
                
                _logger.LogError(ex, "Access denied when trying to open the certificate store. StoreLocation: {StoreLocation}, StoreName: {StoreName}. Ensure you have the necessary permissions.", 
                    certificateStorageOptions.StoreLocation, 
                    certificateStorageOptions.StoreName);
                
                throw;
            }
            catch (CryptographicException ex)
            {
                var certificateStorageOptions = _optionsMonitor.CurrentValue.CertificateProvider.WindowsCertificateStore;
                
                _logger.LogError(ex, "Failed to open the certificate store. StoreLocation: {StoreLocation}, StoreName: {StoreName}. Ensure the store exists and you have permission to access it.", 
                    certificateStorageOptions.StoreLocation, 
                    certificateStorageOptions.StoreName);
                
                throw;
            }
        } 
        #endregion
    }
}
