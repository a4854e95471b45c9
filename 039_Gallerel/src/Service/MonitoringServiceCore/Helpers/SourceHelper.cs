/*
 * Turns a monitoring agent's SourceDto response into a MonitorAgent model with categories,
 * applications and resources. Bad input is repaired along the way: zero ids, missing or duplicate
 * names and unknown references are fixed or dropped, and each repair writes a warning audit log.
 * Categories and applications are mapped before resources, because each resource is linked to the
 * objects built in those two steps and may add auto-created entries to their lists. A second group
 * of methods compares a stored MonitorAgent (source) with a freshly mapped one (externalSource).
 * They match entries through the name and uniqueness comparers and return the entries to delete,
 * insert and update, changing the objects they are given on the way.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Utils.Helpers;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.Service.MonitoringServiceCore.Helpers
{
    /// <summary>
    /// Apart from the audit manager it holds no state between calls, but nearly every method writes
    /// to its arguments: DTO names and descriptions, model ids, status codes and IsDeleted flags.
    /// Callers should not expect their inputs to come back unchanged.
    /// </summary>
    public class SourceHelper
    {
        private readonly ILogger<SourceHelper> _logger;
        private readonly ConnectionStringsSettingsModel _settings;
        /// <summary>
        /// Receives one warning log, marked Failed, for each input item that is repaired, renamed
        /// or rejected during mapping.
        /// </summary>
        private readonly AuditManager _auditManager;

        public SourceHelper(
            ILogger<SourceHelper> logger,
            AuditManager auditManager)
        {
            _logger = logger;
            _auditManager = auditManager;
        }

        /// <summary>
        /// Handle the data we get via DataContract from Monitoring Agent and convert it to own data model.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="responseMonitorAgent"></param>
        /// <param name="logAuditHelper"></param>
        /// <param name="isSupportingMetrics"></param>
        /// <returns></returns>
        public MonitorAgent MapJsonResponseToMonitorAgentModel(MonitorAgent source, SourceDto responseMonitorAgent, LogAuditHelper logAuditHelper, bool isSupportingMetrics)
        {
            // Only forwards to MapMonitorAgentToModel with the same arguments, so both entry
            // points give the same result.
            return this.MapMonitorAgentToModel(source, responseMonitorAgent, logAuditHelper, isSupportingMetrics);
        }

        /// <summary>
        /// Map received data to Monitor model
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dataContractSource"></param>
        /// <param name="logAuditHelper"></param>
        /// <param name="isSupportingMetrics"></param>
        /// <returns></returns>
        public MonitorAgent MapMonitorAgentToModel(MonitorAgent source, SourceDto dataContractSource, LogAuditHelper logAuditHelper, bool isSupportingMetrics)
        {
            // A new model is built on each call; the stored source supplies only its Name and
            // serves as the owning MonitorAgent of every created child.
            var _externalSource = new MonitorAgent();

            // Extensions of zero means the agent reported no capability flags. The caller's
            // isSupportingMetrics is then used as a fallback and writes the Metrics flag into the
            // DTO itself. Example: Extensions 0 with isSupportingMetrics true gives
            // IsSupportingMetrics true and IsSupportingDynamicValues false. When the agent sent
            // any flag, the argument is ignored.
            if (dataContractSource.Extensions == 0)
            {
                if (isSupportingMetrics == true)
                    dataContractSource.Extensions = SourceDtoExtensions.Metrics;
            }

            // Categories and applications must exist before resources are mapped.
            // MapResourcesToModel looks them up by id and appends auto-created entries to these
            // same list objects, so the lists assigned below also hold those additions.
            var _externalCategories = this.MapCategoriesToModel(source, dataContractSource, logAuditHelper);
            var _externalApplications = this.MapApplicationsToModel(source, dataContractSource, logAuditHelper);
            _externalSource.Resources = this.MapResourcesToModel(source, dataContractSource, _externalCategories, _externalApplications, logAuditHelper);

            _externalSource.Categories = _externalCategories;
            _externalSource.Applications = _externalApplications;
            _externalSource.Environment = dataContractSource.Environment;
            _externalSource.Server = dataContractSource.Server;
            _externalSource.Version = dataContractSource.Version;
            _externalSource.AgentType = dataContractSource.AgentType;
            // Both capability flags are read from the possibly patched Extensions value, not from
            // the isSupportingMetrics argument.
            _externalSource.IsSupportingMetrics = dataContractSource.Extensions.HasFlag(SourceDtoExtensions.Metrics);
            _externalSource.IsSupportingDynamicValues = dataContractSource.Extensions.HasFlag(SourceDtoExtensions.DynamicValues);
            // The name is taken from the stored source, not from the agent's response.
            _externalSource.Name = source.Name;

            return _externalSource;
        }

        /// <summary>
        /// Map and handle the data we get for Categories.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="eSource"></param>
        /// <param name="logAuditHelper"></param>
        /// <returns></returns>
        public List<Category> MapCategoriesToModel(MonitorAgent source, SourceDto eSource, LogAuditHelper logAuditHelper)
        {
            // Each DTO is sorted into one of three cases. A zero id is logged and dropped. An id
            // already kept is logged and dropped, so the first occurrence wins. Any other DTO is
            // kept after its name is repaired and made unique.
            var categories = new List<Category>();

            if (eSource.Categories != null)
            {
                foreach (CategoryDto category in eSource.Categories)
                {
                    // Dropped categories are not added to the list, so a resource that refers to
                    // this entry's id later gets an auto-created "Missing Category" entry instead.
                    // A null name is turned into an empty string only so that Trim in the message
                    // cannot throw.
                    if (category.CategoryId == 0)
                    {
                        if (category.Name == null)
                            category.Name = string.Empty;

                        var message = $"Source '{source.Name}' contain error: CategoryId for Category with name '{category.Name.Trim()}' must be set to other than 0 (zero) this may cause Resources to miss this Category";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                    }
                    else if (categories.Any(c => c.CategoryId == category.CategoryId))
                    {
                        if (category.Name == null)
                            category.Name = string.Empty;

                        // The category kept earlier with the same id; it is fetched only to name
                        // it in the warning.
                        var temp_category = categories.Where(c => c.CategoryId == category.CategoryId).First();

                        var message = $"Source '{source.Name}' contain error: CategoryId '{category.CategoryId}' for Category with name '{category.Name.Trim()}' is already set to on Category with Name '{temp_category.Name}', this Category will be skipped";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                    }
                    else
                    {
                        // Name is not set
                        if (string.IsNullOrWhiteSpace(category.Name))
                        {
                            // With an id given, the helper returns at once without checking for
                            // clashes; for example, id 7 gives "Missing Category Name #7". If that
                            // text clashes with a name the agent really sent, the duplicate-name
                            // check below renames it again.
                            category.Name = CreateNewCategoryName(categories, "Missing Category Name", category.CategoryId);

                            // The DTO's description is overwritten, and the agent's original text
                            // is kept inside the new one for reference.
                            category.Description = $"This name is set for Category because Source '{source.Name}' contain error: Category name is not set for CategoryId '{category.CategoryId}' set new name '{category.Name}' for this Category. Original Description '{category.Description}'";

                            var message = $"Source '{source.Name}' contain error: Category name is not set for CategoryId '{category.CategoryId}' set new name '{category.Name}' for this Category";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }

                        // Trimming happens before the duplicate check, so "Disk " and "disk"
                        // collide, because the comparison below ignores case.
                        category.Name = category.Name.Trim();

                        // Name already exists
                        if (categories.Any(c => string.Compare(c.Name, category.Name, true) == 0))
                        {
                            var temp_category = categories.Where(c => string.Compare(c.Name, category.Name, true) == 0).First();

                            // Without an id the helper probes "<name> Duplicate #1", "#2" and so
                            // on against every kept name. Example: ids 1, 2 and 3 all named "Disk"
                            // (any case) are kept as "Disk", "Disk Duplicate #1" and "disk
                            // Duplicate #2", because the third probe finds #1 taken regardless of
                            // case.
                            category.Name = CreateNewCategoryName(categories, category.Name + " Duplicate");
                            category.Description = $"This name is set for Category because Source '{source.Name}' contain error: Duplicates are not allowed Category name '{temp_category.Name}' is already set on CategoryId '{temp_category.CategoryId}', set new name '{category.Name}' for CategoryId '{category.CategoryId}'. Original Description '{category.Description}'";

                            var message = $"Source '{source.Name}' contain error: Duplicates are not allowed Category name '{temp_category.Name}' is already set on CategoryId '{temp_category.CategoryId}', set new name '{category.Name}' for CategoryId '{category.CategoryId}'";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }

                        // Only id, name and description are copied into the model; the DTO, now
                        // holding the repaired values, is not kept.
                        categories.Add(new Category { CategoryId = category.CategoryId, Name = category.Name, Description = category.Description, MonitorAgent = source });
                    }
                }
            }

            return categories;
        }

        /// <summary>
        /// Create new and unique Category name.
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string CreateNewCategoryName(List<Category> categories, string name, int? id = null)
        {
            // With an id the suffix is the id itself and no search is done, so the result is
            // unique only if no kept entry already holds that exact text.
            if (id.HasValue)
                return $"{name} #{id.Value}";

            int index = 1;

            // Linear probe from 1 upward with a case-insensitive match, so the first free number
            // is returned; every probe scans the whole list.
            while (categories.Any(c => string.Compare(c.Name, $"{name} #{index}", true) == 0))
                index++;

            return $"{name} #{index}";
        }

        /// <summary>
        /// Map and handle the data we get for Applications.
        /// </summary>
        /// <param name="monitorAgent"></param>
        /// <param name="eSource"></param>
        /// <param name="logAuditHelper"></param>
        /// <returns></returns>
        public List<Application> MapApplicationsToModel(MonitorAgent monitorAgent, SourceDto eSource, LogAuditHelper logAuditHelper)
        {
            // Follows the same three cases as MapCategoriesToModel. A zero id is logged and
            // dropped, a repeated id is dropped so the first one wins, and any other DTO is kept
            // after its name is repaired, trimmed and made unique without regard to case.
            var applications = new List<Application>();

            if (eSource.Applications != null)
            {
                foreach (ApplicationDto application in eSource.Applications)
                {
                    // Zero-id applications are not kept, so resources that refer to this id get an
                    // auto-created "Missing Application" entry later. A null name becomes empty
                    // only so Trim in the message is safe.
                    if (application.ApplicationId == 0)
                    {
                        if (application.Name == null)
                            application.Name = string.Empty;

                        var message = $"The response from the Monitoring Agent: '{monitorAgent.Name}' contains the error: ApplicationId for Application with name '{application.Name.Trim()}' must be set to other than 0 (zero) this may cause Resources to miss this Application";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                    }
                    else if (applications.Any(a => a.ApplicationId == application.ApplicationId))
                    {
                        if (application.Name == null)
                            application.Name = string.Empty;

                        // Fetched only to show which kept application already owns this id.
                        var temp_application = applications.Where(c => c.ApplicationId == application.ApplicationId).First();

                        var message = $"The response from the Monitoring Agent: '{monitorAgent.Name}' contain error: ApplicationId '{application.ApplicationId}' for Application with name '{application.Name.Trim()}' is already set to on Application with Name '{temp_application.Name}', this Application will be skipped";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                    }
                    else
                    {
                        // Name is not set
                        if (string.IsNullOrWhiteSpace(application.Name))
                        {
                            // The id is passed, so the name is "Missing Application Name #<id>"
                            // with no uniqueness probe; a clash with a real name is caught by the
                            // duplicate check that follows.
                            application.Name = CreateNewApplicationName(applications, "Missing Application Name", application.ApplicationId);

                            application.Description = $"This name is set for Application because the response from the Monitoring Agent: '{monitorAgent.Name}' contain error: Application name is not set for ApplicationId '{application.ApplicationId}', set new name '{application.Name}' for this Application. Original Description '{application.Description}'";

                            var message = $"The response from the Monitoring Agent: '{monitorAgent.Name}' contain error: Application name is not set for ApplicationId '{application.ApplicationId}', set new name '{application.Name}' for this Application";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }

                        // Trimmed before the case-insensitive duplicate check, so names that
                        // differ only in outer spaces or case count as the same.
                        application.Name = application.Name.Trim();

                        // Name already exists
                        if (applications.Any(c => string.Compare(c.Name, application.Name, true) == 0))
                        {
                            var temp_application = applications.Where(c => string.Compare(c.Name, application.Name, true) == 0).First();

                            // No id is passed here, so the helper probes "<name> Duplicate #1",
                            // "#2" and so on until it finds a text not held by any kept
                            // application.
                            application.Name = CreateNewApplicationName(applications, application.Name + " Duplicate");
                            application.Description = $"This name is set for Application because the response from the Monitoring Agent: '{monitorAgent.Name}' contain error: Duplicates are not allowed Application name '{temp_application.Name}' is already set on ApplicationId '{temp_application.ApplicationId}', set new name '{application.Name}' for ApplicationId '{application.ApplicationId}'. Original Description '{application.Description}'";

                            var message = $"The response from the Monitoring Agent: '{monitorAgent.Name}' contain error: Duplicates are not allowed Application name '{temp_application.Name}' is already set on ApplicationId '{temp_application.ApplicationId}', set new name '{application.Name}' for ApplicationId '{application.ApplicationId}'";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }

                        // The model gets only id, name and description plus the owning agent; the
                        // repaired DTO values are what is stored.
                        applications.Add(new Application { ApplicationId = application.ApplicationId, Name = application.Name, Description = application.Description, MonitorAgent = monitorAgent });
                    }
                }
            }

            return applications;
        }

        /// <summary>
        /// Create new and unique Application name.
        /// </summary>
        /// <param name="applications"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string CreateNewApplicationName(IList<Application> applications, string name, int? id = null)
        {
            if (id.HasValue)
                return $"{name} #{id.Value}";

            int index = 1;

            // Unlike the category helper, a null list is accepted and counts as empty, so the
            // result is then "<name> #1".
            if (applications != null)
            {
                while (applications.Any(c => string.Compare(c.Name, $"{name} #{index}", true) == 0))
                    index++;
            }

            return $"{name} #{index}";
        }

        /// <summary>
        /// Map and handle the data we get for Resources.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="eSource"></param>
        /// <param name="categories"></param>
        /// <param name="applications"></param>
        /// <param name="logAuditHelper"></param>
        /// <returns></returns>
        public List<Resource> MapResourcesToModel(MonitorAgent source, SourceDto eSource, List<Category> categories, List<Application> applications, LogAuditHelper logAuditHelper)
        {
            // Each non-null DTO becomes a Resource linked to the category and application matching
            // its ids. Missing links are auto-created, and a resource that repeats an earlier one
            // marks the earlier one as an error and is not added.
            var resources = new List<Resource>();

            if (eSource.Resources != null)
            {
                // Null entries in the agent's list are skipped without an audit log.
                foreach (ResourceDto er in eSource.Resources.Where(r => r != null))
                {
                    #region ResourceName are not set

                    // The name is repaired first because every message below and the uniqueness
                    // test use it. The probe sees only resources kept so far, so the first unnamed
                    // resource becomes "Missing Resource Name #1".
                    if (string.IsNullOrWhiteSpace(er.Name))
                    {
                        er.Name = CreateNewResourceName(resources, "Missing Resource Name");
                        er.Description =
                            $"This name is set for Resource because the response from the Monitoring Agent: '{source.Name}' contain error: Resource name is not set for Resource with CategoryId '{er.CategoryId}' and ApplicationId '{er.ApplicationId}', set new name '{er.Name}' for this Resource. Original Description '{er.Description}'";

                        var message = $"The response from the Monitoring Agent: '{source.Name}' contain error: Resource name is not set for Resource with CategoryId '{er.CategoryId}' and ApplicationId '{er.ApplicationId}', set new name '{er.Name}' for this Resource";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                    }

                    #endregion

                    #region Handle Category

                    // It stays null when CategoryId is 0, so such a resource is stored without a
                    // category and no warning is written.
                    Category category = null!;

                    if (er.CategoryId != 0)
                    {
                        List<Category> temp_category = null!;

                        if (categories != null)
                            temp_category = categories.Where(a => a.CategoryId == er.CategoryId).ToList();

                        // No kept category has this id. This happens when the agent never sent it
                        // or when MapCategoriesToModel dropped it. A placeholder is created and
                        // added to the shared list, so later resources with the same id reuse it
                        // and MapMonitorAgentToModel returns it with the other categories. If the
                        // caller passed null, the new list is local and the caller never sees it.
                        if (categories == null || categories.Count == 0 || temp_category == null || temp_category.Count == 0)
                        {
                            if (categories == null)
                                categories = new List<Category>();

                            // Create new Category as it is missing
                            var newCategory = new Category { MonitorAgent = source, CategoryId = er.CategoryId };
                            // The id is passed, so the name is simply "Missing Category #<id>"; no
                            // probe runs against existing names.
                            newCategory.Name = CreateNewCategoryName(categories.ToList(), "Missing Category", newCategory.CategoryId);
                            newCategory.Description = $"Category Id '{er.CategoryId}' for Resource '{er.Name}' not found. An auto-generated Category '{newCategory.Name}' has been created.";

                            categories.Add(newCategory);

                            var message = $"The response from the Monitoring Agent: '{source.Name}' contains an error: Resource with name '{er.Name}' and CategoryId '{er.CategoryId}' has a CategoryId '{er.CategoryId}' set but there is no Category with CategoryId '{er.CategoryId}'. Create a new Category with name '{newCategory.Name}' for this CategoryId";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }

                        // Queried again after the possible insertion, so First below always finds
                        // at least one entry.
                        temp_category = categories.Where(a => a.CategoryId == er.CategoryId).ToList();

                        category = temp_category.First();

                        // More than one match can only come from a list supplied by another
                        // caller, because MapCategoriesToModel never keeps two entries with the
                        // same id; the first match is used.
                        if (temp_category.Count() > 1)
                        {
                            var message = $"The response from the Monitoring Agent: '{source.Name}' contains an error: Resource with name '{er.Name}' and CategoryId '{er.CategoryId}' has a CategoryId '{er.CategoryId}' set but there are multiple categories with CategoryId '{er.CategoryId}'. Set Category with name '{category.Name}' to this Resource";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }
                    }
                    #endregion

                    #region Handle Application

                    // It stays null when ApplicationId is 0; otherwise it is found or auto-created
                    // in the same way as the category above.
                    Application? application = null!;

                    if (er.ApplicationId != 0)
                    {
                        List<Application> temp_application = null!;

                        if (applications != null)
                            temp_application = applications.Where(a => a.ApplicationId == er.ApplicationId).ToList();

                        // No kept application has this id, so a "Missing Application #<id>"
                        // placeholder is created and added to the shared list. Later resources
                        // with the same id reuse it, and it shows up in the returned model's
                        // applications.
                        if (applications == null || applications.Count == 0 || temp_application == null || temp_application.Count == 0)
                        {
                            if (applications == null)
                                applications = new List<Application>();

                            // Create new Application as it is missing
                            var newApplication = new Application { MonitorAgent = source, ApplicationId = er.ApplicationId };
                            newApplication.Name = this.CreateNewApplicationName(applications, "Missing Application", newApplication.ApplicationId);
                            newApplication.Description = $"This is a auto create Application because the response from the Monitoring Agent: '{source.Name}' contain error: Resource with name '{er.Name}' and CategoryId '{er.CategoryId}' have an ApplicationId '{er.ApplicationId}' set but there are no Application with ApplicationId '{er.ApplicationId}', Create a new Application with name '{newApplication.Name}' for this ApplicationId";

                            applications.Add(newApplication);

                            var message = $"The response from the Monitoring Agent: '{source.Name}' contain error: Resource with name '{er.Name}' and CategoryId '{er.CategoryId}' have an ApplicationId '{er.ApplicationId}' set but there are no Application with ApplicationId '{er.ApplicationId}', Create a new Application with name '{newApplication.Name}' for this ApplicationId";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }

                        // Looked up again after the possible insertion, so First cannot throw
                        // here.
                        temp_application = applications.Where(a => a.ApplicationId == er.ApplicationId).ToList();

                        application = temp_application.First();

                        // Several matches are possible only with a caller-supplied list that
                        // repeats ids; the first one is linked and the rest are reported.
                        if (temp_application.Count() > 1)
                        {
                            var message = $"The response from the Monitoring Agent: '{source.Name}' contain error: Resource with name '{er.Name}' and CategoryId '{er.CategoryId}' have an ApplicationId '{er.ApplicationId}' set but there are multiple Applications with ApplicationId '{er.ApplicationId}', set Application with name '{application.Name}' to this Resource";
                            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));
                        }
                    }

                    #endregion

                    // Trimmed only after the messages above were built, so the uniqueness test and
                    // the stored model use the trimmed name. A blank name has already been
                    // replaced, so the result is never empty.
                    er.Name = er.Name.Trim();

                    // Whether two resources count as the same is decided entirely by this
                    // comparer, and the same comparer is used by the delete, insert and update
                    // diff methods below.
                    Resource_Unique_Comparer resourceNameComparer = new();

                    // The DTO status is cast straight to MonitorStatusCode with no range check, so
                    // any value the agent sends is kept as is.
                    Resource resource = new() { Name = er.Name!, Description = er.Description!, LogText = er.LogText!, StatusCode = (MonitorStatusCode)er.StatusCode, Category = category!, Application = application!, MonitorAgent = source };

                    var duplicate = resources.FirstOrDefault(r => resourceNameComparer.Equals(r, resource));

                    // On a repeat, the earlier kept resource is switched to ERROR with
                    // ResourceDuplicates and its log text is replaced by a description of itself.
                    // The new one is flagged the same way but never added, so only the first copy
                    // survives and it carries the error. A third repeat rewrites the first copy's
                    // log text again, and each repeat writes two audit entries.
                    if (duplicate != null)
                    {
                        var message = $"The response from the Monitoring Agent: '{source.Name}' contains error: Resource duplicates are not allowed, Resource info (Name:'{duplicate.Name}', CategoryId:{er.CategoryId}, ApplicationId:{er.ApplicationId}, Status Code:{duplicate.StatusCode}, Log Text:'{duplicate.LogText}')";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));

                        duplicate.StatusCode = MonitorStatusCode.ERROR;
                        duplicate.LogText = message;
                        duplicate.ErrorCode = MonitorConnectionErrorCode.ResourceDuplicates;

                        message = $"The response from the Monitoring Agent: '{source.Name}' contains error: Resource duplicates are not allowed, Resource info (Name:'{er.Name}', CategoryId:{er.CategoryId}, ApplicationId:{er.ApplicationId}, Status Code:{er.StatusCode}, Log Text:'{er.LogText}')";
                        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Warning));

                        resource.StatusCode = MonitorStatusCode.ERROR;
                        resource.LogText = message;
                        resource.ErrorCode = MonitorConnectionErrorCode.ResourceDuplicates;
                    }
                    else
                    {
                        resources.Add(resource);
                    }
                }
            }

            return resources;
        }

        /// <summary>
        /// Create new and unique Resource name.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string CreateNewResourceName(List<Resource> resource, string name)
        {
            // The list must not be null. The probe runs from 1 upward and ignores case, so with
            // "Missing Resource Name #1" already taken the result is "#2".
            int index = 1;

            while (resource.Any(c => string.Compare(c.Name, $"{name} #{index}", true) == 0))
                index++;

            return $"{name} #{index}";
        }

        /// <summary>
        /// Update external MonitorAgent object with categories from MonitorAgent source object.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public MonitorAgent UpdateExternalSourceWithCategories(MonitorAgent source, MonitorAgent externalSource)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // An explicit NullReferenceException with a message is thrown here, rather than
            // letting the loop below fail on a null list.
            if (source.Categories == null)
                throw new NullReferenceException("source.Categories is null expected a list");
            if (externalSource.Categories == null)
                throw new NullReferenceException("externalSource.Categories is null expected a list");

            var externalCategories = new List<Category>();

            CategoryNameMonitorAgentComparer nameComparer = new();

            // Swaps each mapped category for the stored category with a matching name, so the
            // model refers to stored instances instead of newly built ones.
            foreach (Category externalCategory in externalSource.Categories)
            {
                // First throws InvalidOperationException when no stored category matches by name.
                // So every category in externalSource must already exist in source.Categories
                // before this call.
                Category tempCategory = source.Categories.Where(c => nameComparer.Equals(c, externalCategory)).First();

                // Update external Resources with Category
                if (externalSource.Resources != null)
                    externalSource.Resources.Where(r => nameComparer.Equals(r.Category, externalCategory)).ToList().ForEach(r => r.Category = tempCategory);

                externalCategories.Add(tempCategory);
            }

            // The new list keeps the order of externalSource and holds stored instances only.
            externalSource.Categories = externalCategories;

            stopWatch.Stop();
            stopWatch.Reset();
            return externalSource;
        }

        /// <summary>
        /// Update external MonitorAgent object with Applications from MonitorAgent source object.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public MonitorAgent UpdateExternalSourceWithApplications(MonitorAgent source, MonitorAgent externalSource)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // An explicit NullReferenceException is thrown when either application list is
            // missing.
            if (source.Applications == null)
                throw new NullReferenceException("monitorAgent.Applications is null expected a list");
            if (externalSource.Applications == null)
                throw new NullReferenceException("externalMonitorAgent.Applications is null expected a list");

            var externalApplications = new List<Application>();

            // Replaces each mapped application, and every resource pointing at it, with the stored
            // application that matches by name.
            foreach (Application externalApplication in externalSource.Applications)
            {
                ApplicationNameMonitorAgentComparer nameComparer = new();

                // First throws InvalidOperationException unless source.Applications already holds
                // a name match for every external application.
                Application tempApplication = source.Applications.Where(a => nameComparer.Equals(a, externalApplication)).First();

                // Update external Resources with Application
                if (externalSource.Resources != null)
                    externalSource.Resources.Where(r => nameComparer.Equals(r.Application, externalApplication)).ToList().ForEach(r => r.Application = tempApplication);

                externalApplications.Add(tempApplication);
            }

            // Holds only stored instances, in externalSource order.
            externalSource.Applications = externalApplications;

            stopWatch.Stop();
            stopWatch.Reset();
            return externalSource;
        }

        /// <summary>
        /// Get Categories to delete (object that exist in the database but not in the source).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Category> GetCategoriesToDelete(MonitorAgent source, MonitorAgent externalSource)
        {
            // Returns stored categories that are not marked deleted and have no name match in
            // externalSource. Categories already marked deleted are never returned again.
            try
            {
                CategoryNameMonitorAgentComparer categoryNameComparer = new();

                var categoriesToDelete = new List<Category>();

                // Where is lazy, so the IsDeleted filter is evaluated while the foreach below
                // runs, inside the try block.
                var storedCategories = source.Categories.Where(category => !category.IsDeleted); // Only non-deleted categories

                foreach (var category in storedCategories)
                {
                    if (!externalSource.Categories.Any(externalCategory => categoryNameComparer.Equals(category, externalCategory)))
                    {
                        categoriesToDelete.Add(category);
                    }
                }

                return categoriesToDelete;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Get Categories to insert (object that exist in the source but not in the database).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Category> GetCategoriesToInsert(MonitorAgent source, MonitorAgent externalSource)
        {
            CategoryNameMonitorAgentComparer categoryNameComparer = new();

            var categoriesToInsert = new List<Category>();

            var storedCategories = source.Categories.Where(category => !category.IsDeleted).ToList(); // Only non-deleted categories
            var storedDeletedCategories = source.Categories.Where(category => category.IsDeleted).ToList(); // Only deleted categories

            // Only external categories that match neither an active nor a deleted stored entry by
            // name are inserted. Deleted matches are left to GetCategoriesToUpdate, which revives
            // them. Example: stored {A active, B deleted} and external {A, B, C} give insert {C},
            // update {B, plus A if its data differs} and delete none.
            foreach (Category category in externalSource.Categories)
            {
                if (!storedCategories.Any(currentCategory => categoryNameComparer.Equals(currentCategory, category)))
                {
                    // Handle deleted Category 
                    // Will activate Category or insert it as new depending on if they exist in Database with status isDeleted
                    if (!storedDeletedCategories.Any(deletedCategory => categoryNameComparer.Equals(deletedCategory, category)))
                    {
                        // The mapped object itself loses its id, which tells the store to assign a
                        // new one; the external category is modified in place.
                        category.CategoryId = null;
                        categoriesToInsert.Add(category);
                    }
                }
            }

            return categoriesToInsert;
        }

        /// <summary>
        /// Get Categories to update (object that exist in the database but is modified in the source).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Category> GetCategoriesToUpdate(MonitorAgent source, MonitorAgent externalSource)
        {
            var categoriesToUpdate = new List<Category>();

            CategoryDataComparer categoryDataComparer = new();
            CategoryNameMonitorAgentComparer categoryNameComparer = new();

            var storedCategories = source.Categories.Where(category => !category.IsDeleted).ToList(); // Only non-deleted categories
            var storedDeletedCategories = source.Categories.Where(category => category.IsDeleted).ToList(); // Only deleted categories

            foreach (Category externalCategory in externalSource.Categories)
            {
                // An active stored category with a matching name is preferred; a deleted one with
                // the same name is used only when no active one exists.
                var foundCategory = storedCategories.FirstOrDefault(currentCategory => categoryNameComparer.Equals(currentCategory, externalCategory))
                                    ?? storedDeletedCategories.FirstOrDefault(deletedCategory => categoryNameComparer.Equals(deletedCategory, externalCategory));

                if (foundCategory != null)
                {
                    // A deleted match is always returned, even with unchanged data, because
                    // IsDeleted must be cleared. An active match is returned only when the data
                    // comparer sees a difference.
                    if (foundCategory.IsDeleted || !categoryDataComparer.Equals(foundCategory, externalCategory))
                    {
                        // The stored instance receives the external name and description and is
                        // itself returned, not the mapped object.
                        foundCategory.Name = externalCategory.Name;
                        foundCategory.Description = externalCategory.Description;
                        foundCategory.IsDeleted = false;
                        categoriesToUpdate.Add(foundCategory);
                    }
                }
            }
            return categoriesToUpdate;
        }

        /// <summary>
        /// Get Applications to delete (object that exist in the database but not in the source).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Application> GetApplicationsToDelete(MonitorAgent source, MonitorAgent externalSource)
        {
            // Returns stored applications that are not marked deleted and have no name match in
            // externalSource; ones already deleted are left alone.
            ApplicationNameMonitorAgentComparer applicationNameComparer = new();

            var categoriesToDelete = new List<Application>();

            var storedApplications = source.Applications.Where(application => !application.IsDeleted); // Only non-deleted applications

            foreach (var application in storedApplications)
            {
                if (!externalSource.Applications.Any(externalApplication => applicationNameComparer.Equals(application, externalApplication)))
                    categoriesToDelete.Add(application);
            }

            return categoriesToDelete;
        }

        /// <summary>
        /// Get Applications to insert (object that exist in the source but not in the database).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Application> GetApplicationsToInsert(MonitorAgent source, MonitorAgent externalSource)
        {
            ApplicationNameMonitorAgentComparer applicationNameComparer = new();

            var applicationsToInsert = new List<Application>();

            var storedApplications = source.Applications.Where(application => !application.IsDeleted).ToList(); // Only non-deleted applications
            var storedDeletedApplications = source.Applications.Where(application => application.IsDeleted).ToList(); // Only deleted applications

            foreach (Application application in externalSource.Applications)
            {
                // An application is inserted only when no stored entry, active or deleted, matches
                // it by name. A deleted match is revived by GetApplicationsToUpdate instead of
                // being inserted a second time.
                if (!storedApplications.Any(currentApplication => applicationNameComparer.Equals(currentApplication, application))
                    // Handle deleted Applications
                    // Will activate Application or insert it as new depending on if they exist in Database with status isDeleted
                    && !storedDeletedApplications.Any(deletedApplication => applicationNameComparer.Equals(deletedApplication, application)))
                {
                    // The external object's id is cleared in place so the store gives it a new
                    // one.
                    application.ApplicationId = null;
                    applicationsToInsert.Add(application);
                }
            }

            return applicationsToInsert;
        }

        /// <summary>
        /// Get Applications to update (object that exist in the database but is modified in the source).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Application> GetApplicationsToUpdate(MonitorAgent source, MonitorAgent externalSource)
        {
            var applicationsToUpdate = new List<Application>();

            ApplicationDataComparer applicationDataComparer = new();
            ApplicationNameMonitorAgentComparer applicationNameComparer = new();

            var storedApplications = source.Applications.Where(application => !application.IsDeleted).ToList(); // Only non-deleted applications
            var storedDeletedApplications = source.Applications.Where(application => application.IsDeleted).ToList(); // Only deleted applications

            foreach (Application externalApplication in externalSource.Applications)
            {
                // Active stored applications are searched first; a deleted one with the same name
                // is the fallback.
                var foundApplication = storedApplications.FirstOrDefault(currentApplication => applicationNameComparer.Equals(currentApplication, externalApplication))
                                    ?? storedDeletedApplications.FirstOrDefault(deletedApplication => applicationNameComparer.Equals(deletedApplication, externalApplication));

                if (foundApplication != null)
                {
                    // A deleted match is always revived; an active match is updated only when the
                    // data comparer reports a change.
                    if (foundApplication.IsDeleted || !applicationDataComparer.Equals(foundApplication, externalApplication))
                    {
                        // Name and description are copied onto the stored instance, its deleted
                        // flag is cleared, and that instance goes into the result.
                        foundApplication.Name = externalApplication.Name;
                        foundApplication.Description = externalApplication.Description;
                        foundApplication.IsDeleted = false;
                        applicationsToUpdate.Add(foundApplication);
                    }
                }
            }

            return applicationsToUpdate;
        }

        /// <summary>
        /// Get Resources to delete (object that exist in the database but not in the source).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Resource> GetResourcesToDelete(MonitorAgent source, MonitorAgent externalSource)
        {
            Resource_Unique_Comparer resourceNameComparer = new();

            var resourcesToDelete = new List<Resource>();

            // Only active stored resources are checked, so one already marked deleted is not
            // flagged a second time.
            var storedResources = source.Resources.Where(resource => !resource.IsDeleted); // Only non-deleted resources

            foreach (var resource in storedResources)
            {

                // Matching uses the same uniqueness comparer as mapping; a stored resource with no
                // external match is flagged here.
                if (!externalSource.Resources.Any(externalResource => resourceNameComparer.Equals(resource, externalResource)))
                {
                    // Besides being returned, the stored resource is switched to ERROR with
                    // ResourceDeleted and an explanatory log text. IsDeleted is not set here; the
                    // result list is what marks it for deletion.
                    resource.StatusCode = MonitorStatusCode.ERROR;
                    resource.LogText = @"The Resource is no longer included in the response from the Monitoring Agent and is therefore flagged as deleted.";
                    resource.ErrorCode = MonitorConnectionErrorCode.ResourceDeleted;

                    resourcesToDelete.Add(resource);
                }
            }

            return resourcesToDelete;
        }

        /// <summary>
        /// Get Resources to insert (object that exist in the source but not in the database). 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Resource> GetResourcesToInsert(MonitorAgent source, MonitorAgent externalSource)
        {
            Resource_Unique_Comparer resourceNameComparer = new();

            var resourcesToInsert = new List<Resource>();

            var storedResources = source.Resources.Where(resource => !resource.IsDeleted).ToList(); // Only non-deleted resources
            var storedDeletedResources = source.Resources.Where(resource => resource.IsDeleted).ToList(); // Only deleted resources

            // A resource is inserted only if no stored resource, active or deleted, matches it
            // under the uniqueness comparer.
            foreach (Resource resource in externalSource.Resources)
            {
                if (!storedResources.Any(currentResource => resourceNameComparer.Equals(currentResource, resource))
                    // Handle deleted Resources
                    && !storedDeletedResources.Any(deletedResource => resourceNameComparer.Equals(deletedResource, resource)))
                {
                    // The mapped resource loses its id in place so the store assigns a fresh one.
                    resource.ResourceId = null;
                    resourcesToInsert.Add(resource);
                }
            }

            return resourcesToInsert;
        }

        /// <summary>
        /// Get Resources to update (object that exist in the database but is modified in the source).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="externalSource"></param>
        /// <returns></returns>
        public List<Resource> GetResourcesToUpdate(MonitorAgent source, MonitorAgent externalSource)
        {
            var resourcesToUpdate = new List<Resource>();

            ResourceDataComparer resourceDataComparer = new();
            Resource_Unique_Comparer resourceNameComparer = new();

            var storedResources = source.Resources.Where(resource => !resource.IsDeleted).ToList(); // Only non-deleted resources
            var storedDeletedResources = source.Resources.Where(resource => resource.IsDeleted).ToList(); // Only deleted resources

            foreach (Resource externalResource in externalSource.Resources)
            {
                // A matching active resource is preferred; a deleted stored match is used only
                // when there is no active one.
                var foundResource = storedResources.FirstOrDefault(currentResource => resourceNameComparer.Equals(currentResource, externalResource))
                                    ?? storedDeletedResources.FirstOrDefault(deletedResource => resourceNameComparer.Equals(deletedResource, externalResource));

                if (foundResource != null)
                {
                    // A deleted match is always revived; an active one is updated only when the
                    // data comparer sees a difference.
                    if (foundResource.IsDeleted || !resourceDataComparer.Equals(foundResource, externalResource))
                    {
                        // Name, description, log text, status and error code are copied onto the
                        // stored instance. Its category and application links are not copied, and
                        // IsDeleted is cleared.
                        foundResource.Name = externalResource.Name;
                        foundResource.Description = externalResource.Description;
                        foundResource.LogText = externalResource.LogText;
                        foundResource.StatusCode = externalResource.StatusCode;
                        foundResource.ErrorCode = externalResource.ErrorCode;
                        foundResource.IsDeleted = false;
                        resourcesToUpdate.Add(foundResource);
                    }
                }
            }
            return resourcesToUpdate;
        }
    }
}
