/*
 * Defines early-bound wrappers for six CRM entities: audit, workflow, solution,
 * sdkmessageprocessingstep, asyncoperation and systemuser. Each class hands its logical name to
 * Entity and exposes read-only properties that fetch one attribute by logical name with
 * GetAttributeValue. A missing attribute therefore yields null instead of an error. The
 * assembly-level ProxyTypesAssembly attribute marks this assembly as holding proxy types.
 * EntityLogicalName and AttributeLogicalName tie the classes and properties to CRM names. Option
 * sets come back as OptionSetValue, except state codes, which are cast to the local enums.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;

[assembly: ProxyTypesAssembly]

namespace Gallerel.MonitoringAgent.DynamicsCRM.Managers
{
    /// <summary>
    /// Early-bound CRM entities in the form CrmSvcUtil gives them, with only the attributes
    /// MainManager reads; a client that knows the proxy types assembly hands each entity back as
    /// its class. They stand in MainManager's namespace: in the agent's root namespace Workflow
    /// would hide Models.Data.Workflow from DbWorkflow.
    /// </summary>
    [EntityLogicalName("audit")]
    public partial class Audit : Entity
    {
        /// <summary>
        /// Passing the logical name to Entity makes every new instance carry the audit entity name.
        /// </summary>
        public Audit() : base("audit") { }

        /// <summary>
        /// A reference or nullable type gives null when the record lacks the attribute, so callers
        /// must check before using it.
        /// </summary>
        [AttributeLogicalName("objectid")]
        public EntityReference ObjectId => GetAttributeValue<EntityReference>("objectid");

        [AttributeLogicalName("createdon")]
        public DateTime? CreatedOn => GetAttributeValue<DateTime?>("createdon");

        /// <summary>
        /// Action and Operation stay raw option sets, so callers read their Value numbers
        /// themselves.
        /// </summary>
        [AttributeLogicalName("action")]
        public OptionSetValue Action => GetAttributeValue<OptionSetValue>("action");

        [AttributeLogicalName("operation")]
        public OptionSetValue Operation => GetAttributeValue<OptionSetValue>("operation");
    }

    /// <summary>
    /// Values are the CRM statecode numbers. Casting an int to an enum never throws, so a number
    /// outside these members still becomes a WorkflowState.
    /// </summary>
    public enum WorkflowState
    {
        Draft = 0,
        Activated = 1
    }

    [EntityLogicalName("workflow")]
    public partial class Workflow : Entity
    {
        public Workflow() : base("workflow") { }

        [AttributeLogicalName("workflowid")]
        public Guid? WorkflowId => GetAttributeValue<Guid?>("workflowid");

        [AttributeLogicalName("activeworkflowid")]
        public EntityReference ActiveWorkflowId => GetAttributeValue<EntityReference>("activeworkflowid");

        [AttributeLogicalName("name")]
        public string Name => GetAttributeValue<string>("name");

        [AttributeLogicalName("description")]
        public string Description => GetAttributeValue<string>("description");

        [AttributeLogicalName("category")]
        public OptionSetValue Category => GetAttributeValue<OptionSetValue>("category");

        [AttributeLogicalName("createdon")]
        public DateTime? CreatedOn => GetAttributeValue<DateTime?>("createdon");

        /// <summary>
        /// If statecode is absent, the null-conditional stops before Value and the result is null.
        /// For example, option value 1 becomes WorkflowState.Activated.
        /// </summary>
        [AttributeLogicalName("statecode")]
        public WorkflowState? StateCode => (WorkflowState?)GetAttributeValue<OptionSetValue>("statecode")?.Value;
    }

    [EntityLogicalName("solution")]
    public partial class Solution : Entity
    {
        public Solution() : base("solution") { }

        [AttributeLogicalName("solutionid")]
        public Guid? SolutionId => GetAttributeValue<Guid?>("solutionid");

        [AttributeLogicalName("uniquename")]
        public string UniqueName => GetAttributeValue<string>("uniquename");
    }

    /// <summary>
    /// Here 0 means enabled and 1 disabled.
    /// </summary>
    public enum SdkMessageProcessingStepState
    {
        Enabled = 0,
        Disabled = 1
    }

    [EntityLogicalName("sdkmessageprocessingstep")]
    public partial class SdkMessageProcessingStep : Entity
    {
        public SdkMessageProcessingStep() : base("sdkmessageprocessingstep") { }

        [AttributeLogicalName("sdkmessageprocessingstepid")]
        public Guid? SdkMessageProcessingStepId => GetAttributeValue<Guid?>("sdkmessageprocessingstepid");

        [AttributeLogicalName("name")]
        public string Name => GetAttributeValue<string>("name");

        [AttributeLogicalName("description")]
        public string Description => GetAttributeValue<string>("description");

        [AttributeLogicalName("createdon")]
        public DateTime? CreatedOn => GetAttributeValue<DateTime?>("createdon");

        [AttributeLogicalName("introducedversion")]
        public string IntroducedVersion => GetAttributeValue<string>("introducedversion");

        [AttributeLogicalName("mode")]
        public OptionSetValue Mode => GetAttributeValue<OptionSetValue>("mode");

        /// <summary>
        /// Follows the same pattern as Workflow.StateCode: null when absent, otherwise the option
        /// number cast to the enum.
        /// </summary>
        [AttributeLogicalName("statecode")]
        public SdkMessageProcessingStepState? StateCode => (SdkMessageProcessingStepState?)GetAttributeValue<OptionSetValue>("statecode")?.Value;
    }

    /// <summary>
    /// Has the same numbers as Models.Data.WorkflowOperationState. The two are distinct types, so
    /// moving a value between them needs a cast through int.
    /// </summary>
    public enum AsyncOperationState
    {
        Ready = 0,
        Suspended = 1,
        Locked = 2,
        Completed = 3
    }

    [EntityLogicalName("asyncoperation")]
    public partial class AsyncOperation : Entity
    {
        public AsyncOperation() : base("asyncoperation") { }

        [AttributeLogicalName("workflowactivationid")]
        public EntityReference WorkflowActivationId => GetAttributeValue<EntityReference>("workflowactivationid");

        [AttributeLogicalName("owningextensionid")]
        public EntityReference OwningExtensionId => GetAttributeValue<EntityReference>("owningextensionid");

        [AttributeLogicalName("regardingobjectid")]
        public EntityReference RegardingObjectId => GetAttributeValue<EntityReference>("regardingobjectid");

        [AttributeLogicalName("createdon")]
        public DateTime? CreatedOn => GetAttributeValue<DateTime?>("createdon");

        [AttributeLogicalName("modifiedon")]
        public DateTime? ModifiedOn => GetAttributeValue<DateTime?>("modifiedon");

        [AttributeLogicalName("startedon")]
        public DateTime? StartedOn => GetAttributeValue<DateTime?>("startedon");

        [AttributeLogicalName("completedon")]
        public DateTime? CompletedOn => GetAttributeValue<DateTime?>("completedon");

        [AttributeLogicalName("friendlymessage")]
        public string FriendlyMessage => GetAttributeValue<string>("friendlymessage");

        [AttributeLogicalName("message")]
        public string Message => GetAttributeValue<string>("message");

        [AttributeLogicalName("statecode")]
        public AsyncOperationState? StateCode => (AsyncOperationState?)GetAttributeValue<OptionSetValue>("statecode")?.Value;

        /// <summary>
        /// StatusCode is left as a raw OptionSetValue rather than cast to an enum.
        /// </summary>
        [AttributeLogicalName("statuscode")]
        public OptionSetValue StatusCode => GetAttributeValue<OptionSetValue>("statuscode");
    }

    [EntityLogicalName("systemuser")]
    public partial class SystemUser : Entity
    {
        public SystemUser() : base("systemuser") { }

        [AttributeLogicalName("systemuserid")]
        public Guid? SystemUserId => GetAttributeValue<Guid?>("systemuserid");

        [AttributeLogicalName("domainname")]
        public string DomainName => GetAttributeValue<string>("domainname");

        [AttributeLogicalName("fullname")]
        public string FullName => GetAttributeValue<string>("fullname");

        [AttributeLogicalName("createdon")]
        public DateTime? CreatedOn => GetAttributeValue<DateTime?>("createdon");

        /// <summary>
        /// bool? keeps an absent flag (null) apart from false.
        /// </summary>
        [AttributeLogicalName("isdisabled")]
        public bool? IsDisabled => GetAttributeValue<bool?>("isdisabled");

        [AttributeLogicalName("islicensed")]
        public bool? IsLicensed => GetAttributeValue<bool?>("islicensed");

        /// <summary>
        /// UserLicenseType is read as a plain int?, unlike CALType and AccessMode, which are option
        /// sets.
        /// </summary>
        [AttributeLogicalName("userlicensetype")]
        public int? UserLicenseType => GetAttributeValue<int?>("userlicensetype");

        [AttributeLogicalName("caltype")]
        public OptionSetValue CALType => GetAttributeValue<OptionSetValue>("caltype");

        [AttributeLogicalName("accessmode")]
        public OptionSetValue AccessMode => GetAttributeValue<OptionSetValue>("accessmode");
    }
}
