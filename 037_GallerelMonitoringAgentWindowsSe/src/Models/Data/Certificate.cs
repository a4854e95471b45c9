using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
	/// <summary>
	/// Represents a certificate from a certificate store.
	/// </summary>
	public class Certificate : BaseUsage
	{
		/// <summary>
		/// Gets the application/resource that is monitored.
		/// </summary>
		public Application Application { get; internal set; }

		/// <summary>
		/// Gets the certificate chain. It is read by the checks and left out of the views' JSON
		/// (no template reads it; Mono cannot serialize the certificates it holds).
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public X509Chain Chain { get; internal set; }

		/// <summary>
		/// From where is the certificate loaded, localmachine or myuser
		/// </summary>
		public StoreLocation CertificateStoreLocation { get; set; }

		/// <summary>
		/// What is the name of the store, typically Personal or My. <remarks>Can also be a pre-defined well know name.</remarks>
		/// </summary>
		public StoreName CertificateStoreFolder { get; set; }

		/// <summary>
		/// What is the name of the folder or store name. Like custom ApplicationName etc.
		/// </summary>
		public string CertificateStoreFolderString { get; set; }

		/// <summary>
		/// Gets which certificate store this was found in (e.g., Personal, My). Prefers custom string if present.
		/// </summary>
		public string StoreName
		{
			// A custom store name wins; the enum value is used only when the string is null or
			// empty.
			get
			{
				if (!string.IsNullOrEmpty(this.CertificateStoreFolderString))
				{
					return this.CertificateStoreFolderString;
				}

				return ConstantsForCertificates.GetUserFriendlyStoreNameFromEnumValue(this.CertificateStoreFolder);
			}
		}

		/// <summary>
		/// Gets the date and time from which this certificate is valid.
		/// </summary>
		public DateTime ValidFromDateTime { get; set; }

		/// <summary>
		/// Gets the date and time from which this certificate is valid.
		/// </summary>
		public string ValidFrom { get { return ValidFromDateTime.ToString("u"); } }

		/// <summary>
		/// Gets the date and time from which this certificate is valid.
		/// </summary>
		public string ValidFromUTC { get { return ValidFromDateTime.ToString(); } }

		/// <summary>
		/// Gets the date and time until which this certificate is valid.
		/// </summary>
		public DateTime ValidToDateTime { get; set; }

		/// <summary>
		/// Gets the date and time until which this certificate is valid.
		/// </summary>
		public string ValidTo { get { return ValidToDateTime.ToString("u"); } }

		/// <summary>
		/// Gets the date and time until which this certificate is valid.
		/// </summary>
		public string ValidToUTC { get { return ValidToDateTime.ToString(); } }

		/// <summary>
		/// Gets the "friendly" name of the certificate if there is any set. If not the certificate subject name is returned.
		/// </summary>
		public string FriendlyName { get; set; }

		/// <summary>
		/// Gets a value indicating whether this certificate has expired.
		/// </summary>
		public bool HasExpired { get { return ValidToDateTime < DateTime.Now; } }

		public bool Impersonated { get; set; }

		/// <summary>
		/// Gets the distinguished name of the certificate issuer.
		/// </summary>
		public X500DistinguishedName IssuerName { get; set; }

		/// <summary>
		/// Gets the simple issuer name.
		/// </summary>
		public string IssuerSimpleName { get; set; }

		/// <summary>
		/// Gets the subject (simple) name.
		/// </summary>
		public string SubjectSimpleName { get; set; }

		/// <summary>
		/// Gets the distinguished name of the certificate subject.
		/// </summary>
		public X500DistinguishedName SubjectName { get; set; }

		/// <summary>
		/// Gets the certificate thumbprint.
		/// </summary>
		/// <value>40-digit hexadecimal string identifying the certificate.</value>
		public string Thumbprint { get; set; }

		/// <summary>
		/// Gets the version of the X.509 standard that is used for this certificate.
		/// </summary>
		public int Version { get; set; }

		// Private Key Analysis
		/// <summary>
		/// Gets a value indicating whether this certificate has a private key.
		/// </summary>
		public bool HasPrivateKey { get; set; }

		/// <summary>
		/// Gets a value indicating whether the private key is accessible.
		/// </summary>
		public bool IsPrivateKeyAccessible { get; set; }

		/// <summary>
		/// Gets a value indicating whether the private key is exportable.
		/// </summary>
		public bool IsPrivateKeyExportable { get; set; }

		/// <summary>
		/// Gets the storage location of the private key (HSM, software, certificate store).
		/// </summary>
		public string PrivateKeyStorageLocation { get; set; }

		/// <summary>
		/// Gets the private key length in bits.
		/// </summary>
		public int PrivateKeyLength { get; set; }

		/// <summary>
		/// Gets the private key algorithm (RSA, ECDSA).
		/// </summary>
		public string PrivateKeyAlgorithm { get; set; }

		// Cryptographic Information
		/// <summary>
		/// Gets the signature algorithm OID.
		/// </summary>
		public string SignatureAlgorithm { get; set; }

		/// <summary>
		/// Gets the signature algorithm in friendly format (e.g., "SHA256WITHRSA").
		/// </summary>
		public string SignatureAlgorithmFriendly { get; set; }

		/// <summary>
		/// Gets a value indicating whether the signature algorithm is weak (MD5, SHA-1).
		/// </summary>
		public bool IsWeakSignatureAlgorithm { get; set; }

		/// <summary>
		/// Gets the hash algorithm used.
		/// </summary>
		public string HashAlgorithm { get; set; }

		/// <summary>
		/// Gets the hash algorithm bit strength.
		/// </summary>
		public int HashAlgorithmBits { get; set; }

		/// <summary>
		/// Gets the public key algorithm.
		/// </summary>
		public string PublicKeyAlgorithm { get; set; }

		/// <summary>
		/// Gets the public key length in bits.
		/// </summary>
		public int PublicKeyLength { get; set; }

		// Chain Validation
		/// <summary>
		/// Gets a value indicating whether the certificate chain has validation errors.
		/// </summary>
		public bool HasChainErrors { get; set; }

		/// <summary>
		/// Gets the number of chain validation errors.
		/// </summary>
		public int ChainErrorCount { get; set; }

		/// <summary>
		/// Gets detailed chain validation errors if any exist.
		/// </summary>
		public List<ChainValidationError> ChainErrors { get; set; }

		// EKU (Enhanced Key Usage)
		/// <summary>
		/// Gets the enhanced key usages as OIDs.
		/// </summary>
		public List<string> EnhancedKeyUsages { get; set; }

		/// <summary>
		/// Gets the enhanced key usages in friendly format.
		/// </summary>
		public List<string> EnhancedKeyUsagesFriendly { get; set; }

		/// <summary>
		/// Gets the key usage flags.
		/// </summary>
		public string KeyUsage { get; set; }

		/// <summary>
		/// Gets a value indicating whether the certificate has Server Authentication EKU.
		/// </summary>
		public bool HasServerAuthEKU { get; set; }

		/// <summary>
		/// Gets a value indicating whether the certificate has Client Authentication EKU.
		/// </summary>
		public bool HasClientAuthEKU { get; set; }

		/// <summary>
		/// Gets a value indicating whether the certificate has Code Signing EKU.
		/// </summary>
		public bool HasCodeSigningEKU { get; set; }

		// Subject Alternative Names
		/// <summary>
		/// Gets the Subject Alternative Names from the certificate.
		/// </summary>
		public List<string> SubjectAlternativeNames { get; set; }

		/// <summary>
		/// Gets the number of Subject Alternative Names.
		/// </summary>
		public int SANCount { get; set; }

		/// <summary>
		/// Gets a value indicating whether the certificate is a wildcard certificate.
		/// </summary>
		public bool IsWildcardCertificate { get; set; }

		/// <summary>
		/// Gets a value indicating whether the certificate has multi-level wildcards (.example.com).
		/// </summary>
		public bool IsMultiLevelWildcard { get; set; }

		/// <summary>
		/// Gets wildcard domains if applicable.
		/// </summary>
		public List<string> WildcardDomains { get; set; }
		// ========== THIRD-LEVEL ANALYSIS PROPERTIES ==========

		public bool HasActivePrivateKeyOverrides { get; set; }
		public bool HasActiveWeakCryptoOverrides { get; set; }
		public bool HasActiveChainOverrides { get; set; }
		public bool HasActivePurposeOverrides { get; set; }
		public bool HasActiveRevocationOverrides { get; set; }

		public string PrivateKeyOverrideNotes { get; set; }
		public string WeakCryptoOverrideNotes { get; set; }
		public string ChainOverrideNotes { get; set; }
		public string PurposeOverrideNotes { get; set; }
		public string RevocationDiagnosticsNotes { get; set; }

		public bool IsUsedInIIS { get; set; }
		public int IISBindingCount { get; set; }
		public List<IISCertificateBinding> IISBindings { get; set; }

		public bool IsDuplicate { get; set; }
		public int DuplicateCount { get; set; }
		public List<string> DuplicateThumbprints { get; set; }
		public bool HasDuplicateWithPrivateKey { get; set; }

		public RevocationCheckResult RevocationCheck { get; set; }

		public ResourceStatusCode EvaluationStatus { get; set; }
		public string EvaluationLogText { get; set; }
	}

	public class RevocationCheckResult
	{
		public string Mode { get; set; }                      // "Full", "Offline", "Disabled"
		public string Status { get; set; }                    // "Good", "Revoked", "Unknown", "Disabled", "Failed"
		public string CheckMethod { get; set; }               // "CRL", "OCSP", "CRL+OCSP", "None"

		public DateTime? CRLLastUpdate { get; set; }
		public DateTime? CRLNextUpdate { get; set; }
		public bool CRLIsExpired { get; set; }
		public string CRLDistributionPoint { get; set; }

		public string OCSPResponder { get; set; }
		public int? OCSPResponseTimeMs { get; set; }
		public bool OCSPResponderAvailable { get; set; }

		public string FailureReason { get; set; }
		public bool RevocationCheckDisabled { get; set; }

		// Computed properties
		public bool StatusIsGood => Status?.Equals("Good", StringComparison.OrdinalIgnoreCase) ?? false;
		public bool StatusIsRevoked => Status?.Equals("Revoked", StringComparison.OrdinalIgnoreCase) ?? false;
		public bool StatusIsUnknown => Status?.Equals("Unknown", StringComparison.OrdinalIgnoreCase) ?? false;
	}

	public class CertificateChainElement
	{
		public string Arrow { get; set; }                     // "├─ Intermediate" with indentation
		public string Type { get; set; }                      // "Root", "Intermediate"
		public string Name { get; set; }                      // Subject name
		public string Thumbprint { get; set; }
		public string FriendlyName { get; set; }
		public bool CertificateVerified { get; set; }
		public string SignatureAlgorithm { get; set; }        // e.g., "sha384RSA"
		public bool CertificateArchived { get; set; }
		public DateTime ValidFromDateTime { get; set; }       // Original DateTime value
		public DateTime ValidToDateTime { get; set; }         // Original DateTime value
		public string ValidFrom { get { return ValidFromDateTime.ToString("u"); } } // Backward compatible formatted string
		public string ValidFromUTC { get { return ValidFromDateTime.ToString(); } } // Backward compatible formatted string
		public string ValidTo { get { return ValidToDateTime.ToString("u"); } } // Backward compatible formatted string
		public string ValidToUTC { get { return ValidToDateTime.ToString(); } } // Backward compatible formatted string

		// Chain element errors (for ChainStatus evaluation)
		public List<ChainValidationError> ChainErrors { get; set; }
		/// <summary>
		/// Both null and empty lists count as no errors.
		/// </summary>
		public bool HasChainErrors => ChainErrors != null && ChainErrors.Count > 0;
		public string SignatureAlgorithmFriendly { get; set; }
		public string HashAlgorithm { get; set; }
		public int HashAlgorithmBits { get; set; }
		public string PublicKeyAlgorithm { get; set; }
		public int PublicKeyLength { get; set; }
		public bool IsWeakSignatureAlgorithm { get; set; }
	}
}
