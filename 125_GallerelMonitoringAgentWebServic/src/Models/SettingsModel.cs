/*
 * Top-level agent configuration (environment, debug flag, version, applications and web services)
 * plus a validator that collects the rules it finds broken into a list of Error objects.
 * IsValidConfiguration first runs application-level checks. It then checks each web service's
 * application link, URI, query parameters and headers. Last comes a Name-plus-ApplicationId
 * uniqueness check. Most checks add an error and carry on, so one call can report several
 * problems, but two cases return false at once. TokenUserNamePasswordAuthentication is a separate
 * settings shape for token login credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.WebServices.Models;

public class SettingsModel
{
    public string Environment { get; set; }

    public bool Debug { get; set; }

    public string Version { get; set; }

    public List<Application> Applications { get; set; }

    public List<WebService> WebServices { get; set; }

    /// <summary>
    /// Returns true only when errors ends up empty. Example: two applications named 'Shop' plus one
    /// service with an unparsable URI add APP-002 and a URI error, and the method returns false.
    /// </summary>
    public bool IsValidConfiguration(out List<Error> errors)
    {
        errors = new List<Error>();

        // Web Services defined but no Applications
        if (WebServices != null && WebServices.Count > 0 && (Applications == null || Applications.Count == 0))
        {
            errors.Add(new Error
            {
                Code = "APP-001", Title = "Configuration error",
                Message =
                    "There are no Application entries defined. You must associate all configurations with an Application. Then, add one or more Applications and retry the save operation."
            });
            // Returns at once: with no Application to link to, this is the only error reported and
            // no later check runs.
            return false;
        }

        // Duplicate Applications (Name)
        if (Applications.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name).Any(g => g.Count() > 1))
            errors.Add(new Error
            {
                Code = "APP-002", Title = "Duplicate error",
                Message = "Duplicates of Applications (Name) are not allowed. Make sure to set unique names"
            });

        //Duplicate Applications (ApplicationId)
        if (Applications.Where(t => !string.IsNullOrEmpty($"{t.ApplicationId}")).GroupBy(x => $"{x.ApplicationId}")
            .Any(g => g.Count() > 1))
            errors.Add(new Error
            {
                Code = "APP-003", Title = "Duplicate error",
                Message = "Duplicates of Applications (ApplicationId) are not allowed. Make sure to set unique Ids"
            });

        // Comparer used by the Name-and-ApplicationId grouping after the loop.
        var uniqueComparer = new WebServiceNameApplicationComparer();
        // A null WebServices is treated as empty, so this loop and the later grouping add nothing.
        foreach (var ws in WebServices ?? Enumerable.Empty<WebService>())
        {
            // A null or zero ApplicationId counts as unassigned and is not checked. Only a nonzero
            // id must match an existing Application.
            if (ws.ApplicationId.HasValue && ws.ApplicationId != 0 &&
                !Applications.Any(a => a.ApplicationId == ws.ApplicationId))
                errors.Add(new Error
                {
                    Title = "Missing application",
                    Message =
                        $"The Web Service with Name: '{ws.Name}' has an Application ID set to '{ws.ApplicationId}' but there is no Application with this ID."
                });

            try
            {
                // The created request is thrown away. Create is called only so that a malformed or
                // unsupported URI throws and becomes an error.
                WebRequest.Create(ws.Uri);
            }
            catch (Exception ex)
            {
                errors.Add(new Error { Title = "URI is invalid", Message = "The URI '" + ws.Uri + "' for Web Service with Name: '" + ws.Name + "' is invalid. '" + ex.Message + "'." });
            }

            // Names are grouped with the default case-sensitive string equality, and blank names
            // are skipped. So 'id' and 'ID' are not duplicates, and several blank parameters are
            // not flagged.
            if (ws.Request.QueryParams.Count > 0)
            {
                // Duplicate Query Params
                if (ws.Request.QueryParams.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1))
                {
                    errors.Add(new Error
                    {
                        Code = "APP-004", Title = "Duplicate error",
                        Message = "Duplicate Query Parameters are not allowed in Web Service: '" + ws.Name + "'."
                    });
                }

                foreach (var queryParam in ws.Request.QueryParams)
                {
                    // A local-time date parameter needs a TimeZoneId. UTC parameters do not.
                    if (queryParam.IsDateTime && !queryParam.IsUTC && string.IsNullOrWhiteSpace(queryParam.TimeZoneId))
                    {
                        errors.Add(new Error
                        {
                            Code = "APP-005",
                            Title = "Configuration error",
                            Message = "The Query Param: '" + queryParam.Name + "' in Web Service Configuration: '" + ws.Name + "' must have a TimeZone set."
                        });
                    }

                    // Checked separately from the time zone rule, so one parameter can produce
                    // both APP-005 and APP-006.
                    if (queryParam.IsDateTime && string.IsNullOrWhiteSpace(queryParam.Value))
                    {
                        errors.Add(new Error
                        {
                            Code = "APP-006",
                            Title = "Configuration error",
                            Message = "The Query Param: '" + queryParam.Name + "' in Web Service Configuration: '" + ws.Name + "' must have a value set."
                        });
                    }

                    if (queryParam.IsDateTime)
                    {
                        try
                        {
                            // Parse is called only to see whether it throws, and the result is
                            // unused. A blank value already reported as APP-006 is parsed as well
                            // and can add APP-007 too.
                            var testdate = DateTimeGenerator.Parse(queryParam.Value, queryParam.IsUTC, queryParam.Format, queryParam.TimeZoneId);
                        }
                        catch (Exception ex)
                        {
                            errors.Add(new Error
                            {
                                Code = "APP-007",
                                Title = "Configuration error",
                                Message = "The Value is not supported for The Query Param: '" + queryParam.Name + "' in Web Service Configuration: '" + ws.Name + "'. Please review the documentation to learn about valid syntax. Error: '" + ex.Message + "'"
                            });
                        }
                    }
                }
            }

            // Header names use the same case-sensitive, blank-skipping duplicate test as query
            // parameters.
            if (ws.Request.Headers.Count > 0)
            {
                // Duplicate Headers
                if (ws.Request.Headers.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name)
                    .Any(g => g.Count() > 1))
                {
                    errors.Add(new Error
                    {
                        Code = "APP-010", Title = "Duplicate error",
                        Message = "Duplicate Headers are not allowed in Web Service: '" + ws.Name + "'."
                    });
                }
            }
        }

        // It's an error if there is more than one WebService with same Name and ApplicationId
        var duplicateNameAndApplication =
            (WebServices ?? Enumerable.Empty<WebService>()).GroupBy(ws => ws, uniqueComparer).Where(wsg => wsg.Count() > 1);

        // Each duplicated group gets its own error, reported with the group's first service. The
        // method then returns false whatever the earlier checks found.
        if (duplicateNameAndApplication.Count() > 0)
        {
            foreach (var duplicateItem in duplicateNameAndApplication)
            {
                var item = duplicateItem.Key;
                errors.Add(new Error
                {
                    Title = "Name and Application must be unique",
                    Message =
                        $"Web Services are unique by Name and Application there are one or more Web Services with Name: '{item.Name}' and ApplicationId: '{item.ApplicationId}'."
                });
            }

            return false;
        }

        // Reached only when no Name-and-ApplicationId pair repeats, so the result depends only on
        // the errors collected above.
        return errors.Count == 0;
    }
}

/// <summary>
/// Credentials for logging in at a token endpoint. The password is held as a ProtectedString.
/// </summary>
public class TokenUserNamePasswordAuthentication
{
    public bool Enabled { get; set; }

    public string User { get; set; }

    public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString Password { get; set; }

    public string TokenUrl { get; set; }
}
