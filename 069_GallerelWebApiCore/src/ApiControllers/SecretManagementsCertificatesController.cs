using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Config;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// A settings-protection certificate as it is returned by the REST API.
    /// The certificate may carry a private key, so the full PFX is returned base64-encoded in
    /// <see cref="PfxBase64"/>.
    /// </summary>
    public class SecretManagementCertificateDto
    {
        /// <summary>
        /// The certificate Subject.
        /// </summary>
        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// The certificate Thumbprint (the cert identifier).
        /// </summary>
        public string Thumbprint { get; set; } = string.Empty;

        /// <summary>
        /// Start of the certificate validity, always UTC.
        /// </summary>
        public DateTime NotBeforeUtc { get; set; }

        /// <summary>
        /// End of the certificate validity, always UTC.
        /// </summary>
        public DateTime NotAfterUtc { get; set; }

        /// <summary>
        /// When the row was created or last written, UTC.
        /// </summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// The certificate, including its private key, as a base64-encoded PKCS#12 blob.
        /// </summary>
        public string PfxBase64 { get; set; } = string.Empty;
    }

    /// <summary>
    /// The request body of a save (PUT) call: a certificate to store, as a base64-encoded
    /// passwordless PKCS#12 blob carried in a JSON body. It overwrites the row whose
    /// (owner id, thumbprint identity) the certificate resolves to.
    /// </summary>
    public class SaveSecretManagementCertificateRequest
    {
        /// <summary>
        /// The certificate Subject as supplied by the caller.
        /// </summary>
        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// The certificate Thumbprint as supplied by the caller.
        /// </summary>
        public string Thumbprint { get; set; } = string.Empty;

        /// <summary>
        /// Start of the certificate validity as supplied by the caller, always UTC.
        /// </summary>
        public DateTime NotBeforeUtc { get; set; }

        /// <summary>
        /// End of the certificate validity as supplied by the caller, always UTC.
        /// </summary>
        public DateTime NotAfterUtc { get; set; }

        /// <summary>
        /// The certificate, including its private key, as a base64-encoded passwordless PKCS#12
        /// blob.
        /// </summary>
        public string PfxBase64 { get; set; } = string.Empty;
    }

    /// <summary>
    /// Validates an uploaded settings-protection certificate PFX and the declared metadata against
    /// it. Bounded decode limits guard the upload against decode and memory abuse.
    /// </summary>
    public static class SecretManagementCertificateRequestValidator
    {
        /// <summary>
        /// The maximum accepted PFX size in bytes (1 MiB).
        /// </summary>
        public const int MaxPfxBytes = 1048576;

        /// <summary>
        /// Validates a certificate upload request against the PFX it was uploaded with. Decodes the
        /// request's base64 PKCS#12 blob with bounded <see cref="System.Security.Cryptography.X509Certificates.Pkcs12LoaderLimits.Defaults"/>
        /// limits, requires the decoded blob to carry a private key, and requires the PFX-derived
        /// Thumbprint and Subject to match the caller-declared <paramref name="request"/> values
        /// case-insensitively.
        /// </summary>
        /// <param name="request">The certificate upload request; its metadata must match the PFX.</param>
        /// <param name="pfxBytes">The decoded PFX bytes on success, <see langword="null"/> otherwise.</param>
        /// <param name="certificate">The PFX-derived certificate on success, <see langword="null"/> otherwise. The caller owns its disposal.</param>
        /// <param name="code">A machine-readable validation outcome code (for example <c>missing_pfx</c>, <c>invalid_base64</c>, <c>pfx_too_large</c>, <c>invalid_pfx</c>, <c>missing_private_key</c>, <c>thumbprint_mismatch</c>, <c>subject_mismatch</c>) on failure, otherwise <see cref="string.Empty"/>.</param>
        /// <param name="errorMessage">A human-readable description of the validation failure, otherwise <see cref="string.Empty"/>.</param>
        /// <returns><see langword="true"/> when the PFX passed validation and the metadata matches it; otherwise <see langword="false"/>.</returns>
        public static bool TryValidate(
            SaveSecretManagementCertificateRequest request,
            out byte[] pfxBytes,
            out X509Certificate2 certificate,
            out string code,
            out string errorMessage)
        {
            pfxBytes = null;
            certificate = null;
            code = string.Empty;
            errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(request.PfxBase64))
            {
                code = "missing_pfx";
                errorMessage = "The request must carry the certificate as a base64-encoded PFX in 'pfxBase64'.";
                return false;
            }

            byte[] decodedPfx;
            try
            {
                decodedPfx = Convert.FromBase64String(request.PfxBase64);
            }
            catch (FormatException)
            {
                code = "invalid_base64";
                errorMessage = "The 'pfxBase64' value is not valid base64.";
                return false;
            }

            if (decodedPfx.Length > MaxPfxBytes)
            {
                code = "pfx_too_large";
                errorMessage = $"The PFX exceeds the maximum size of {MaxPfxBytes} bytes (1 MiB).";
                return false;
            }

            X509Certificate2 loadedCertificate;
            try
            {
                loadedCertificate = X509CertificateLoader.LoadPkcs12(
                    decodedPfx, password: null, keyStorageFlags: X509KeyStorageFlags.EphemeralKeySet);
            }
            catch (Exception)
            {
                code = "invalid_pfx";
                errorMessage = "The 'pfxBase64' value is not a loadable, password-less PKCS#12 blob.";
                return false;
            }

            if (!loadedCertificate.HasPrivateKey)
            {
                loadedCertificate.Dispose();
                code = "missing_private_key";
                errorMessage = "The PFX does not contain a private key.";
                return false;
            }

            if (!string.Equals(loadedCertificate.Thumbprint, request.Thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                var pfxThumbprint = loadedCertificate.Thumbprint;
                loadedCertificate.Dispose();
                code = "thumbprint_mismatch";
                errorMessage = $"The request thumbprint '{request.Thumbprint}' does not match the thumbprint '{pfxThumbprint}' recomputed from the PFX.";
                return false;
            }

            if (!string.Equals(loadedCertificate.Subject, request.Subject, StringComparison.OrdinalIgnoreCase))
            {
                var pfxSubject = loadedCertificate.Subject;
                loadedCertificate.Dispose();
                code = "subject_mismatch";
                errorMessage = $"The request subject '{request.Subject}' does not match the subject '{pfxSubject}' of the PFX.";
                return false;
            }

            pfxBytes = decodedPfx;
            certificate = loadedCertificate;
            return true;
        }
    }

    /// <summary>
    /// Exposes the settings-protection certificate surface of the REST API
    /// (<c>api/SecretManagementsCertificates</c>). A certificate may carry its private key (the
    /// PKCS#12 blob rides base64-encoded in the JSON body), so the list and get endpoints require
    /// authentication like the rest of the surface. A save (PUT) whose PFX carries no private key
    /// is rejected with a problem detail.
    /// </summary>
    [ApiController]
    [Route("api/SecretManagementsCertificates")]
    [OutputCache(PolicyName = "NoCache")]
    [Authorize]
    public class SecretManagementsCertificatesController : ControllerBase
    {
        private readonly Microsoft.Extensions.Logging.ILogger<SecretManagementsCertificatesController> _logger;
        private readonly ISecretManagementCertificatesRepository _repository;

        public SecretManagementsCertificatesController(
            Microsoft.Extensions.Logging.ILogger<SecretManagementsCertificatesController> logger,
            ISecretManagementCertificatesRepository repository)
        {
            _logger = logger;
            _repository = repository;
        }

        /// <summary>
        /// Gets every settings-protection certificate (including its private-key PFX) of one
        /// database, identified by its <c>UniqueId</c>.
        /// </summary>
        /// <param name="uniqueId">The database <c>UniqueId</c>, taken from the <c>Uri</c> path. The nil GUID is rejected.</param>
        /// <returns>
        /// An <see cref="StatusCodes.Status200OK"/> result with a JSON array of every stored
        /// certificate; each carries its metadata and its full PFX base64-encoded in
        /// <see cref="SecretManagementCertificateDto.PfxBase64"/>.
        /// Or an <see cref="StatusCodes.Status400BadRequest"/> result with a problem detail
        /// carrying the machine-readable code <c>empty_id</c> when <paramref name="uniqueId"/> is
        /// empty.
        /// Or an <see cref="StatusCodes.Status500InternalServerError"/> result with a problem
        /// detail if the certificates could not be read from the database.
        /// </returns>
        /// <response code="200">Returns the settings-protection certificates of the database (possibly an empty array).</response>
        /// <response code="400">Returned with the code <c>empty_id</c> when the nil GUID is used as the owner id.</response>
        /// <response code="500">Returned when the certificates could not be read from the database.</response>
        [HttpGet]
        [Route("{uniqueId:guid}")]
        [ProducesResponseType(typeof(SecretManagementCertificateDto[]), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> List(Guid uniqueId)
        {
            try
            {
                if (uniqueId == Guid.Empty)
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest, "empty_id", "The owner id must not be the empty GUID.");
                }

                var certificates = await _repository.SelectByUniqueIdAsync(uniqueId);
                return Ok(certificates.Select(ToDto).ToArray());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Uri: '{SecretManagementCertificates_List_RequestUri}', {SecretManagementCertificates_List_ErrorMessage}", HttpContext.GetRequestUriString(), ex.Message);
                return ProblemWithCode(StatusCodes.Status500InternalServerError, "internal_error", "Could not get the settings-protection certificates.");
            }
        }

        /// <summary>
        /// Gets one settings-protection certificate (including its private-key PFX) of one
        /// database, identified by the database <c>UniqueId</c> and the certificate
        /// <c>Thumbprint</c>.
        /// </summary>
        /// <param name="uniqueId">The database <c>UniqueId</c>, taken from the <c>Uri</c> path. The nil GUID is rejected.</param>
        /// <param name="thumbprint">The certificate <c>Thumbprint</c> (the (owner id, thumbprint) identity), taken from the <c>Uri</c> path.</param>
        /// <returns>
        /// An <see cref="StatusCodes.Status200OK"/> result with the certificate, including its
        /// full PFX base64-encoded in <see cref="SecretManagementCertificateDto.PfxBase64"/>.
        /// Or an <see cref="StatusCodes.Status400BadRequest"/> result with a problem detail
        /// carrying the machine-readable code <c>empty_id</c> when <paramref name="uniqueId"/> is
        /// empty.
        /// Or an <see cref="StatusCodes.Status404NotFound"/> result with a problem detail carrying
        /// the code <c>not_found</c> when no such certificate is stored.
        /// Or an <see cref="StatusCodes.Status500InternalServerError"/> result with a problem
        /// detail if the certificate could not be read from the database.
        /// </returns>
        /// <response code="200">Returns the settings-protection certificate.</response>
        /// <response code="400">Returned with the code <c>empty_id</c> when the nil GUID is used as the owner id.</response>
        /// <response code="404">Returned with the code <c>not_found</c> when no such certificate is stored.</response>
        /// <response code="500">Returned when the certificate could not be read from the database.</response>
        [HttpGet]
        [Route("{uniqueId:guid}/{thumbprint}")]
        [ProducesResponseType(typeof(SecretManagementCertificateDto), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetByThumbprint(Guid uniqueId, string thumbprint)
        {
            try
            {
                if (uniqueId == Guid.Empty)
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest, "empty_id", "The owner id must not be the empty GUID.");
                }

                var certificate = await _repository.SelectByUniqueIdAndThumbprintAsync(uniqueId, thumbprint);

                if (certificate is null)
                {
                    return ProblemWithCode(StatusCodes.Status404NotFound, "not_found", $"No certificate with thumbprint '{thumbprint}' is stored for owner '{uniqueId:D}'.");
                }

                return Ok(ToDto(certificate));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Uri: '{SecretManagementCertificates_Get_RequestUri}', {SecretManagementCertificates_Get_ErrorMessage}", HttpContext.GetRequestUriString(), ex.Message);
                return ProblemWithCode(StatusCodes.Status500InternalServerError, "internal_error", "Could not get the settings-protection certificate.");
            }
        }

        /// <summary>
        /// Saves one settings-protection certificate into the store, overwriting the row whose
        /// (owner id, thumbprint identity) the certificate resolves to. The PFX must carry a
        /// private key.
        /// </summary>
        /// <param name="uniqueId">The database <c>UniqueId</c>, taken from the <c>Uri</c> path. The nil GUID is rejected.</param>
        /// <param name="request">The certificate to store, as a base64-encoded passwordless PKCS#12 blob carried in the JSON body.</param>
        /// <returns>
        /// An <see cref="StatusCodes.Status200OK"/> result with the owner's complete
        /// certificate set after the save as a JSON array of every stored certificate; each
        /// carries its metadata and its full PFX base64-encoded in
        /// <see cref="SecretManagementCertificateDto.PfxBase64"/>.
        /// Or an <see cref="StatusCodes.Status400BadRequest"/> result with a problem detail
        /// carrying a machine-readable validation code (<c>empty_id</c>, <c>missing_body</c>,
        /// <c>missing_pfx</c>, <c>invalid_base64</c>, <c>pfx_too_large</c>, <c>invalid_pfx</c>,
        /// <c>missing_private_key</c>, <c>thumbprint_mismatch</c>, <c>subject_mismatch</c>) when
        /// the request is incomplete, malformed or inconsistent with its PFX.
        /// Or an <see cref="StatusCodes.Status500InternalServerError"/> result with a problem
        /// detail if the certificate could not be written to the database.
        /// </returns>
        /// <response code="200">Returns the owner's complete set of settings-protection certificates after the save.</response>
        /// <response code="400">Returned with a machine-readable code (<c>empty_id</c>, <c>missing_body</c>, <c>missing_pfx</c>, <c>invalid_base64</c>, <c>pfx_too_large</c>, <c>invalid_pfx</c>, <c>missing_private_key</c>, <c>thumbprint_mismatch</c> or <c>subject_mismatch</c>) when the request is incomplete, malformed or inconsistent with its PFX.</response>
        /// <response code="500">Returned when the certificate could not be written to the database.</response>
        [HttpPut]
        [Route("{uniqueId:guid}")]
        [ProducesResponseType(typeof(SecretManagementCertificateDto[]), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> Put(Guid uniqueId, [FromBody] SaveSecretManagementCertificateRequest request)
        {
            try
            {
                if (uniqueId == Guid.Empty)
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest, "empty_id", "The owner id must not be the empty GUID.");
                }

                if (request is null)
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest, "missing_body", "The request body must carry the certificate to store.");
                }

                if (!SecretManagementCertificateRequestValidator.TryValidate(request, out byte[] pfxBytes, out X509Certificate2 certificate, out string validationCode, out string validationMessage))
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest, validationCode, validationMessage);
                }

                SecretManagementCertificate row;
                using (certificate)
                {
                    row = new SecretManagementCertificate
                    {
                        UniqueId = uniqueId,
                        Thumbprint = certificate.Thumbprint,
                        Subject = certificate.Subject,
                        Pfx = pfxBytes,
                        NotBefore = certificate.NotBefore.ToUniversalTime(),
                        NotAfter = certificate.NotAfter.ToUniversalTime(),
                    };
                }

                await _repository.UpsertAsync(row, SequentialGuid.NewSequentialGuid());

                var certificates = await _repository.SelectByUniqueIdAsync(uniqueId);
                return Ok(certificates.Select(ToDto).ToArray());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Uri: '{SecretManagementCertificates_Put_RequestUri}', {SecretManagementCertificates_Put_ErrorMessage}", HttpContext.GetRequestUriString(), ex.Message);
                return ProblemWithCode(StatusCodes.Status500InternalServerError, "internal_error", "Could not save the settings-protection certificate.");
            }
        }

        private static SecretManagementCertificateDto ToDto(SecretManagementCertificate row) => new()
        {
            Subject = row.Subject,
            Thumbprint = row.Thumbprint,
            PfxBase64 = Convert.ToBase64String(row.Pfx),
            NotBeforeUtc = DateTime.SpecifyKind(row.NotBefore, DateTimeKind.Utc),
            NotAfterUtc = DateTime.SpecifyKind(row.NotAfter, DateTimeKind.Utc),
            CreatedUtc = DateTime.SpecifyKind(row.Created, DateTimeKind.Utc),
        };

        private ObjectResult ProblemWithCode(int statusCode, string code, string detail)
        {
            var result = Problem(detail: detail, statusCode: statusCode);
            ((Microsoft.AspNetCore.Mvc.ProblemDetails)result.Value).Extensions["code"] = code;
            return result;
        }
    }
}
