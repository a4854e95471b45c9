using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Agent.WebServices.Helpers;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.WebServices
{
    /// <summary>
    /// Converts old settings schema (before DevKit) to new schema format.
    /// </summary>
    public static class SettingsSchemaConversionExtensions
    {
        /// <summary>
        /// Handles migration of Debug flag to Serilog LogLevel.MinimumLevel.
        /// If true, sets Serilog minimum level to "Debug"; if false, sets to "Error".
        /// </summary>
        /// <param name="oldSettingsModel">Source settings</param>
        /// <param name="settingsRoot">Destination settings root</param>
        private static void MigrateDebugFlag(SettingsModelVersion16 oldSettingsModel, SettingsRoot settingsRoot)
        {
            // Debug true maps to "Debug", and false maps to "Error", so a converted agent logs
            // only errors under the Gallerel namespace unless it was in debug mode.
            string serilogLevel = oldSettingsModel.Debug ? "Debug" : "Error";
            
            // Ensure Override dictionary exists
            if (settingsRoot.Serilog.LogLevel.MinimumLevel.Override == null)
            {
                // A settings root loaded without an Override section would throw on the indexer
                // below, so an empty dictionary is created first. An existing dictionary keeps its
                // other entries; only the "Gallerel" key is overwritten.
                settingsRoot.Serilog.LogLevel.MinimumLevel.Override = [];
            }
            
            // Set Gallerel namespace override to match the old Debug flag
            settingsRoot.Serilog.LogLevel.MinimumLevel.Override["Gallerel"] = serilogLevel;
        }

        /// <summary>
        /// Converts old settings model (version 1.6, pre-DevKit) to new SettingsRoot (2.0.0+) format.
        /// </summary>
        /// <param name="oldSettingsModel">Source settings (version 1.6)</param>
        /// <param name="settingsRoot">Destination settings root (version 2.0.0 default)</param>
        /// <param name="jObject">Source JSON object.</param>
        public static void ConvertToNewSchema(this SettingsModelVersion16 oldSettingsModel, SettingsRoot settingsRoot, Newtonsoft.Json.Linq.JObject jObject)
        {
            // Version 1.6 → 2.0.0 conversion: Pre-DevKit schema to new structured schema
            if (oldSettingsModel.Version == "1.6" && settingsRoot.Version == "2.0.0")
            {
                // Basic agent metadata - copy from old to new
                settingsRoot.Environment = oldSettingsModel.Environment ?? string.Empty;
                
                // Handle Debug flag → Serilog LogLevel.MinimumLevel migration
                MigrateDebugFlag(oldSettingsModel, settingsRoot);

                // Only migrate lists that have data (old default had empty lists for apps/WebServices)
                if (oldSettingsModel.Applications != null && oldSettingsModel.Applications.Count > 0)
                {
                    // The whole list is replaced, not merged, so any applications already present
                    // in the default settings root are dropped when the old file has at least one.
                    // Empty or null old lists leave the new defaults untouched.
                    settingsRoot.Settings.Monitoring.Applications =
                        oldSettingsModel.Applications.Select(oldConfig => new Application
                        {
                            Name = oldConfig.Name ?? string.Empty,
                            ApplicationId = oldConfig.ApplicationId,
                            Description = oldConfig.Description ?? string.Empty
                        }).ToList();
                }
                
                // Each migrated web service gets a fresh ConfigurationId, so converting the same
                // old file twice yields different ids for the same endpoints.
                if (oldSettingsModel.WebServices != null && oldSettingsModel.WebServices.Count > 0)
                {
                    settingsRoot.Settings.Monitoring.WebServices =
                        oldSettingsModel.WebServices.Select(oldConfig => new WebServiceConfiguration
                        {
                            Name = oldConfig.Name ?? string.Empty,
                            ApplicationId = oldConfig.ApplicationId,
                            ConfigurationId = Guid.NewGuid(),
                            Description = oldConfig.Description ?? string.Empty,
                            Enabled = oldConfig.Enabled,
                            PollingInterval = oldConfig.PollingInterval < settingsRoot.Settings.Monitoring.IntervalInSeconds 
                                ? settingsRoot.Settings.Monitoring.IntervalInSeconds + 1 
                                : oldConfig.PollingInterval,
                            Uri = oldConfig.Uri ?? string.Empty,
                            Request = ConvertRequest(oldConfig.Request),
                            Response = ConvertResponse(oldConfig.Response)
                        }).ToList();
                }

                // Update version to reflect new schema
                settingsRoot.Version = "2.0.1";
            }
        }

        /// <summary>
        /// Converts old RequestConfiguration v1.6 to new RequestConfiguration.
        /// Ensures default values are meaningful and preserved as-is from old schema.
        /// </summary>
        private static RequestConfiguration ConvertRequest(Request16 oldRequest)
        {
            // A missing request block yields the new type's defaults rather than null, so every
            // converted web service always has a Request object.
            if (oldRequest == null)
            {
                return new RequestConfiguration();
            }

            // Zero or negative timeout and certificate day counts fall back to 30, 14 and 7. Retry
            // settings and the remaining flags are copied as they are, including zero.
            return new RequestConfiguration
            {
                Method = oldRequest.Method ?? "GET",
                Timeout = oldRequest.Timeout > 0 ? oldRequest.Timeout : 30,
                IsSoapRequest = oldRequest.IsSoapRequest,
                Body = oldRequest.Body,
                AllowRetries = oldRequest.AllowRetries,
                RetryCount = oldRequest.RetryCount,
                RetryStatusCode = oldRequest.RetryStatusCode, // same status numbers
                HttpsEvaluateCertificate = oldRequest.HttpsEvaluateCertificate,
                HttpsCertificateWarningDays = oldRequest.HttpsCertificateWarningDays > 0 ? oldRequest.HttpsCertificateWarningDays : 14,
                HttpsCertificateErrorDays = oldRequest.HttpsCertificateErrorDays > 0 ? oldRequest.HttpsCertificateErrorDays : 7,
                HttpsForce = oldRequest.HttpsForce,
                HttpsAllowInvalid = oldRequest.HttpsAllowInvalid,
                Headers = ConvertHeaders(oldRequest.Headers),
                QueryParams = ConvertQueryParams(oldRequest.QueryParams),
                Impersonation = ConvertImpersonation(oldRequest.Impersonation),
                BasicAuthentication = ConvertBasicAuth(oldRequest.BasicAuthentication),
                OAuth2Authentication = ConvertOAuth2Auth(oldRequest.OAuth2Authentication),
                TokenUserNamePasswordAuthentication = ConvertTokenAuth(oldRequest.TokenUserNamePasswordAuthentication),
                CertificateAuthentication = ConvertCertificateAuth(oldRequest.CertificateAuthentication)
            };
        }

        /// <summary>
        /// Converts old ResponseConfiguration v1.6 to new ResponseConfiguration.
        /// </summary>
        private static ResponseConfiguration ConvertResponse(Response16 oldResponse)
        {
            // A missing response block yields defaults rather than null, so every converted web
            // service always has a Response object.
            if (oldResponse == null)
            {
                return new ResponseConfiguration();
            }

            // Only the sample counts get a fallback of 5 when zero or negative. Warning and error
            // times are copied even when zero.
            return new ResponseConfiguration
            {
                WarningTimeEnabled = oldResponse.WarningTimeEnabled,
                WarningTime = oldResponse.WarningTime,
                WarningSamplesCount = oldResponse.WarningSamplesCount > 0 ? oldResponse.WarningSamplesCount : 5,
                ErrorTimeEnabled = oldResponse.ErrorTimeEnabled,
                ErrorTime = oldResponse.ErrorTime,
                ErrorSamplesCount = oldResponse.ErrorSamplesCount > 0 ? oldResponse.ErrorSamplesCount : 5,
                ExpectedHttpStatusCodes = ConvertExpectedStatusCodes(oldResponse.ExpectedHttpStatusCodes),
                BodyEvaluations = ConvertBodyEvaluations(oldResponse.BodyEvaluations)
            };
        }

        /// <summary>
        /// Converts old RequestHeader16 list to new RequestHeader list.
        /// </summary>
        private static List<RequestHeader> ConvertHeaders(List<RequestHeader16> oldHeaders)
        {
            // Null and empty both give a new empty list, so the converted settings never carry a
            // null header list.
            if (oldHeaders == null || oldHeaders.Count == 0)
            {
                return new List<RequestHeader>();
            }

            // Null names and values become empty strings. Duplicate header names are kept as
            // separate entries.
            return oldHeaders.Select(h => new RequestHeader
            {
                Name = h.Name ?? string.Empty,
                Value = h.Value ?? string.Empty
            }).ToList();
        }

        /// <summary>
        /// Converts old QueryParam16 list to new QueryParam list.
        /// </summary>
        private static List<QueryParam> ConvertQueryParams(List<QueryParam16> oldQueryParams)
        {
            // Null and empty both give a new empty list, so the converted settings never carry a
            // null query parameter list.
            if (oldQueryParams == null || oldQueryParams.Count == 0)
            {
                return new List<QueryParam>();
            }

            // TimeZoneId and Format are copied without a null fallback, unlike Name and Value.
            return oldQueryParams.Select(qp => new QueryParam
            {
                Name = qp.Name ?? string.Empty,
                Value = qp.Value ?? string.Empty,
                IsDateTime = qp.IsDateTime,
                IsUTC = qp.IsUTC,
                TimeZoneId = qp.TimeZoneId,
                Format = qp.Format
            }).ToList();
        }

        /// <summary>
        /// Converts old Impersonation16 to new ImpersonationAuth.
        /// </summary>
        private static ImpersonationAuth? ConvertImpersonation(Impersonation16 oldImpersonation)
        {
            // An absent block becomes a disabled object rather than null, matching the other
            // authentication converters.
            if (oldImpersonation == null)
            {
                return new ImpersonationAuth() { Enabled = false };
            }

            // The password goes through the legacy protected-string conversion so the old
            // protected format is carried into the new one instead of being copied raw.
            return new ImpersonationAuth
            {
                Enabled = oldImpersonation.Enabled,
                DomainUser = oldImpersonation.DomainUser?.ToString(),
                Password = WebRequesterHelper.ConvertLegacyProtectedString(oldImpersonation.Password)
            };
        }

        /// <summary>
        /// Converts old BasicAuthentication16 to new BasicAuth.
        /// </summary>
        private static BasicAuth ConvertBasicAuth(BasicAuthentication16 oldBasicAuth)
        {
            // An absent block becomes a disabled object rather than null.
            if (oldBasicAuth == null)
            {
                return new BasicAuth() { Enabled = false };
            }

            // Only the password is run through the legacy conversion; the user name is copied as
            // is.
            return new BasicAuth
            {
                Enabled = oldBasicAuth.Enabled,
                User = oldBasicAuth.User,
                Password = WebRequesterHelper.ConvertLegacyProtectedString(oldBasicAuth.Password)
            };
        }

        /// <summary>
        /// Converts old OAuth2Authentication16 to new OAuth2Auth.
        /// </summary>
        private static OAuth2Auth ConvertOAuth2Auth(OAuth2Authentication16 oldOAuth2)
        {
            // An absent block becomes a disabled object rather than null.
            if (oldOAuth2 == null)
            {
                return new OAuth2Auth() { Enabled = false };
            }

            // Only the client secret is run through the legacy conversion; the URLs, client id and
            // scope are copied as they are.
            return new OAuth2Auth
            {
                Enabled = oldOAuth2.Enabled,
                ClientId = oldOAuth2.ClientId,
                ClientSecret = WebRequesterHelper.ConvertLegacyProtectedString(oldOAuth2.ClientSecret),
                AuthorizeUrl = oldOAuth2.AuthorizeUrl,
                CallbackUrl = oldOAuth2.CallbackUrl,
                TokenUrl = oldOAuth2.TokenUrl,
                Scope = oldOAuth2.Scope
            };
        }

        /// <summary>
        /// Converts old TokenUserNamePasswordAuthentication16 to new TokenUserNamePasswordAuth.
        /// </summary>
        private static TokenUserNamePasswordAuth ConvertTokenAuth(TokenUserNamePasswordAuthentication16 oldTokenAuth)
        {
            // An absent block becomes a disabled object rather than null.
            if (oldTokenAuth == null)
            {
                return new TokenUserNamePasswordAuth() { Enabled = false };
            }

            // Only the password is run through the legacy conversion.
            return new TokenUserNamePasswordAuth
            {
                Enabled = oldTokenAuth.Enabled,
                User = oldTokenAuth.User,
                Password = WebRequesterHelper.ConvertLegacyProtectedString(oldTokenAuth.Password),
                TokenUrl = oldTokenAuth.TokenUrl
            };
        }

        /// <summary>
        /// Converts old CertificateAuth16 to new CertificateAuth.
        /// </summary>
        private static CertificateAuth ConvertCertificateAuth(CertificateAuth16 oldCertAuth)
        {
            // An absent block becomes a disabled object rather than null.
            if (oldCertAuth == null)
            {
                return new CertificateAuth() { Enabled = false };
            }

            // The certificate password is copied directly, without the legacy protected-string
            // conversion applied to the other secrets. SourceType is cast by numeric value, so the
            // two enums must keep matching underlying numbers.
            return new CertificateAuth
            {
                Enabled = oldCertAuth.Enabled,
                File = oldCertAuth.File,
                CertificatePassword = oldCertAuth.CertificatePassword,
                SourceType = (CertificateSourceType)oldCertAuth.SourceType, // cast enum
                Input = oldCertAuth.Input,
                Store = oldCertAuth.Store == null ? new CertificateStore() :
                new CertificateStore
                {
                    Name = oldCertAuth.Store.Name,
                    Location = oldCertAuth.Store.Location,
                    FindType = oldCertAuth.Store.FindType,
                    Value = oldCertAuth.Store.Value ?? string.Empty,
                    OnlyValidCertificate = oldCertAuth.Store.OnlyValidCertificate
                }
            };
        }

        /// <summary>
        /// Converts old ExpectedHttpStatusCode16 list to new ExpectedHttpStatusCode list.
        /// </summary>
        private static List<ExpectedHttpStatusCode> ConvertExpectedStatusCodes(List<ExpectedHttpStatusCode16> oldStatusCodes)
        {
            // Null and empty both give a new empty list.
            if (oldStatusCodes == null || oldStatusCodes.Count == 0)
            {
                return new List<ExpectedHttpStatusCode>();
            }

            // Codes are copied one for one; duplicates are not removed.
            return oldStatusCodes.Select(sc => new ExpectedHttpStatusCode
            {
                HttpStatusCode = sc.HttpStatusCode
            }).ToList();
        }

        /// <summary>
        /// Converts old BodyEvaluation16 list to new BodyEvaluation list.
        /// </summary>
        private static List<Gallerel.Agent.WebServices.Settings.BodyEvaluation> ConvertBodyEvaluations(List<Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit.BodyEvaluation16> oldBodyEvaluations)
        {
            // Null and empty both give a new empty list.
            if (oldBodyEvaluations == null || oldBodyEvaluations.Count == 0)
            {
                return new List<Gallerel.Agent.WebServices.Settings.BodyEvaluation>();
            }

            // The expression type is stored by enum member name, so renaming a member of the old
            // enum changes the migrated string.
            return oldBodyEvaluations.Select(be => new Gallerel.Agent.WebServices.Settings.BodyEvaluation
            {
                // Convert XelOperatorSelection enum to expression string
                ExpressionType = be.ExpressionType.ToString(),
                Expression = be.Expression ?? string.Empty,
                ExpectedResult = be.ExpectedResult,
                ExpectNoMatch = be.ExpectNoMatch,
                LogicalOperator = (int)be.LogicalOperator // Cast byte to int
            }).ToList();
        }
    }
}
