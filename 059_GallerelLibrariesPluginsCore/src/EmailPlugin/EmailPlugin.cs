using System.Security.Cryptography.X509Certificates;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Gallerel.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Libraries.Plugins.Core.EmailPlugin
{
    /// <summary>
    /// Static helpers only. Subclasses inherit the address check and the SMTP send.
    /// </summary>
    public abstract class EmailPlugin
    {
        /// <summary>
        /// Default SMTP timeout of 30 seconds.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Validates if the email address is valid.
        /// </summary>
        /// <param name="emailAddress">The email address to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        public static bool IsValidAddress(string emailAddress)
        {
            // Null, empty and whitespace-only input is rejected before parsing, so MimeKit never
            // sees it.
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                return false;
            }

            // Any parse exception is turned into false, so callers get a yes/no answer and never
            // an exception.
            try
            {
                MailboxAddress.Parse(emailAddress);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Send a email message.<para>Specify: UserName, Password, Server, SourceEmail, ToEmail, Subject, Message, IsHTML.</para>
        /// </summary>
        /// <param name="enableSSL">If SSL should be used.</param>
        /// <param name="port">Port Number.</param>
        /// <param name="server">SMTP Server.</param>
        /// <param name="authentication">User name and password authentication.</param>
        /// <param name="senderAddress">Sender Address.</param>
        /// <param name="recipientAddress">Recipient Address.</param>
        /// <param name="subject">Subject Field.</param>
        /// <param name="message">Message.</param>
        /// <param name="isHtml">Is the message HTML formatted?</param>
        /// <param name="ignoreCertificateRevocationErrors">If <c>true</c>, allows SSL/TLS connections to succeed when the SMTP server's certificate has a revocation check failure (RevocationStatusUnknown or OfflineRevocation) - common in on-premise SMTP deployments with private CAs or disabled CRL/OCSP services. All other SSL/TLS validation errors (untrusted root, hostname mismatch, expired certificate, revoked certificate) still fail the connection. Defaults to <c>false</c> for strict certificate validation.</param>
        /// <param name="forceDisableSSL">If <c>true</c> and <paramref name="enableSSL"/> is <c>false</c>, forces plaintext SMTP connection by disabling SSL/TLS entirely. Used as a last-resort workaround for on-premise SMTP servers that don't support SSL or have complex certificate chains. Defaults to <c>false</c>.</param>
        /// <param name="timeout">SMTP connection and operation timeout. If null, defaults to <see cref="DefaultTimeout"/> (30 seconds).</param>
        public static async Task SendEmail(bool enableSSL, int port, string server, Authentication authentication, string senderAddress, string recipientAddress, string subject,
             string message, bool isHtml, bool ignoreCertificateRevocationErrors = false, bool forceDisableSSL = false, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            // Checked first so a missing address gives a clearer message than the format checks
            // would.
            if (string.IsNullOrEmpty(senderAddress) || string.IsNullOrEmpty(recipientAddress))
            {
                throw new InvalidOperationException("You must specify SenderAddress and RecipientAddress!");
            }

            if (!IsValidAddress(senderAddress))
            {
                throw new InvalidOperationException($"Invalid sender address: {senderAddress}");
            }

            if (!IsValidAddress(recipientAddress))
            {
                throw new InvalidOperationException($"Invalid recipient address: {recipientAddress}");
            }

            // Disposed at the end of scope, which also covers the paths where authentication or
            // sending throws.
            using var smtp = new SmtpClient();

            // Apply timeout before connection attempt
            smtp.Timeout = (int)(timeout ?? DefaultTimeout).TotalMilliseconds;

            // If ignoreCertificateRevocationErrors is true, set up a certificate validation callback
            // This allows connections when the server's certificate has revocation check errors
            // (RevocationStatusUnknown or OfflineRevocation) which are common with on-premise email servers
            if (ignoreCertificateRevocationErrors)
            {
                // The callback is installed only when revocation failures are tolerated. Otherwise
                // MailKit's default validation applies.
                smtp.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                {
                    // When validation found no problems, the callback passes the certificate.
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                    {
                        // No errors, accept the certificate
                        return true;
                    }

                    // Only when chain errors are the sole flag. If name-mismatch or not-available
                    // flags are combined with chain errors, the value is not equal and the
                    // certificate is rejected.
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                    {
                        // Check if all chain status errors are revocation-related
                        var allRevocationErrors = true;
                        // Every chain status must be a revocation status. One other status, for
                        // example an untrusted root, rejects the certificate.
                        foreach (var chainStatus in chain.ChainStatus)
                        {
                            if (chainStatus.Status != X509ChainStatusFlags.RevocationStatusUnknown 
                                && chainStatus.Status != X509ChainStatusFlags.OfflineRevocation)
                            {
                                allRevocationErrors = false;
                                break;
                            }
                        }

                        if (allRevocationErrors)
                        {
                            // Only revocation errors, accept the certificate
                            return true;
                        }
                    }

                    // Other SSL errors (untrusted root, hostname mismatch, expired, etc.)
                    // will still cause the connection to fail
                    return false;
                };
            }

            // Determine SSL socket options:
            // - enableSSL=true: Use STARTTLS (modern approach)
            // - forceDisableSSL=true: Use plaintext SMTP
            // - Otherwise: Auto-detect SSL/TLS based on port and server capabilities
            var secureSocketOptions = enableSSL 
                ? SecureSocketOptions.StartTls 
                : forceDisableSSL 
                    ? SecureSocketOptions.None  // Plaintext SMTP - no encryption
                    : SecureSocketOptions.Auto;  // Auto-detect based on port
            
            // When enableSSL is true, StartTls wins even if forceDisableSSL is also true.
            await smtp.ConnectAsync(server, port, secureSocketOptions, cancellationToken);

            // Null or disabled authentication means the message is sent without signing in.
            if (authentication is not null && authentication.Enabled)
            {
                // Type matching is an exact, case-sensitive ordinal comparison. An unmatched type
                // skips authentication silently.
                if (string.Equals(authentication.Type, AuthenticationTypes.OAuth))
                {
                    // The "as" cast gives null if the object is not a ClientCredentialsAuth, and
                    // the next line then throws NullReferenceException.
                    var oauthParameters = authentication as ClientCredentialsAuth;
                    if (string.IsNullOrEmpty(oauthParameters.ClientSecret) || string.IsNullOrEmpty(oauthParameters.ClientId) ||
                        string.IsNullOrEmpty(oauthParameters.OpenIdEndpointConfiguration))
                        throw new InvalidOperationException("You must specify ClientId, ClientSecret, and OpenIdEndpointConfiguration!");

                    // Get an Access Token from OAuth2 provider.
                    var accessToken = await TokenServiceHelper.GetAuthenticationToken(authentication, false, default);

                    // The sender address is used as the OAuth2 user name.
                    await smtp.AuthenticateAsync(new SaslMechanismOAuth2(senderAddress, accessToken), cancellationToken);
                }
                else if (string.Equals(authentication.Type, AuthenticationTypes.Basic))
                {
                    // A mismatched type gives null here, just as in the OAuth branch.
                    var basicCredentialsAuth = authentication as BasicAuth;

                    // Validate Basic Auth Credentials
                    if (string.IsNullOrEmpty(basicCredentialsAuth.Username) || string.IsNullOrEmpty(basicCredentialsAuth.Password))
                        throw new InvalidOperationException("You must specify Username and Password!");

                    await smtp.AuthenticateAsync(new SaslMechanismLogin(basicCredentialsAuth.Username, basicCredentialsAuth.Password), cancellationToken);
                }
            }

            // The message is built only after the connection and sign-in succeed.
            var email = new MimeMessage();
            email.From.Add(MailboxAddress.Parse(senderAddress));
            email.To.Add(MailboxAddress.Parse(recipientAddress));
            email.Subject = subject;
            // isHtml chooses the MIME subtype, text/html or text/plain.
            email.Body = new TextPart(isHtml ? "html" : "plain")
            {
                Text = message
            };

            await smtp.SendAsync(email, cancellationToken);

            // Passing true sends QUIT, ending the session cleanly. This step is skipped if
            // SendAsync throws.
            await smtp.DisconnectAsync(true, cancellationToken);
        }
    }
}
