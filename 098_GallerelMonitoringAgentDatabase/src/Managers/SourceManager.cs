/*
 * Collects the source through the base class, then merges applications whose names match
 * regardless of case into the first of each group. The merged application keeps the first id,
 * gathers the non-blank descriptions separated by a dashed line, and every resource that pointed
 * at a dropped duplicate is repointed to the kept id. Example: "Db" (id 1, "a") and "db" (id 3,
 * "b") become one "Db" with id 1 and description "a", the separator, then "b", each ending in a
 * newline, and resources with id 3 get id 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.Database.Models;

namespace Gallerel.MonitoringAgent.Database.Managers
{
    public class SourceManager : SourceManagerBase<ExtendedServiceSettings>
    {
        /// <summary>
        /// The base class copies only Extensions from this default source and keeps its Categories
        /// as the full list to filter later.
        /// </summary>
        public SourceManager(ref ExtendedServiceSettings settings, List<IPartialManager> partialManagers) : base(ref settings, new Libraries.Contracts.DataContracts.Source
        {
            Extensions = SourceExtensions.None,
            Categories = CategoriesHelper.CreateCategories()
        }, partialManagers)
        {
        }

        public override Source GetSource()
        {
            var sw = StartGetSource();
            var result = EndGetSource(sw);

            List<Application> applications = [];

            // In case we find duplicated Application names we group those in a single Application instead, this is for better healthreport.
            foreach (var applicationGroup in result.Applications.GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase))
            {
                var application = applicationGroup.First();
                applications.Add(application);
                // A single application is kept as is, including its description.
                if (applicationGroup.Count() > 1)
                {
                    StringBuilder sb = new();
                    if (!string.IsNullOrWhiteSpace(application.Description))
                    {
                        sb.AppendLine(application.Description);
                    }

                    foreach (var duplicateApplication in applicationGroup.Skip(1))
                    {
                        if (!string.IsNullOrWhiteSpace(duplicateApplication.Description))
                        {
                            // The separator goes only between non-blank descriptions, never before
                            // the first one written.
                            if (sb.Length > 0)
                            {
                                sb.AppendLine("------------------------------------------");
                            }

                            sb.AppendLine(duplicateApplication.Description);
                        }

                        foreach (var resource in result.Resources.Where(r => r.ApplicationId == duplicateApplication.ApplicationId))
                        {
                            resource.ApplicationId = application.ApplicationId;
                        }
                    }

                    // AppendLine leaves a trailing newline, and if every description in the group
                    // is blank the result is an empty string.
                    application.Description = sb.ToString();
                }
            }

            result.Applications = applications;

            return result;
        }
    }
}
