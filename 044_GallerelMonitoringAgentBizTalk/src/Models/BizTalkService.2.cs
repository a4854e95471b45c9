/*
 * Identifies one BizTalk service by Guid, name and numeric Type, and maps that Type to labels and
 * BizTalkCategories codes. GetServiceTypeName and GetName build display text, with GetName
 * preferring NewName over Name. GetCategory combines a main instance-state category with the
 * service Type to choose a more specific category. It returns 0 when no pair matches.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;

public class BizTalkService
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string NewName { get; set; }

    public int ApplicationId { get; set; }

    public int Type { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// Only the orchestration, receive port and send port types get a label. Any other Type returns
    /// its number as text.
    /// </summary>
    public string GetServiceTypeName()
    {
        // Convert Type
        if (this.Type == BizTalkCategories.Orchestration)
        {
            return "Orchestration";
        }

        if (this.Type == BizTalkCategories.ReceivePort)
        {
            return "Receive Port";
        }

        if (this.Type == BizTalkCategories.SendPort)
        {
            return "Send Port";
        }

        return this.Type.ToString();
    }

    /// <summary>
    /// NewName is used when it has any non-whitespace text; otherwise Name is used even when null,
    /// which concatenates as empty. Example: NewName blank, Name "Proc", category "Suspended" gives
    /// "Proc - Suspended"; a null Name gives " - Suspended".
    /// </summary>
    public string GetName(string categoryName)
    {
        if (!string.IsNullOrWhiteSpace(this.NewName))
        {
            return this.NewName + " - " + categoryName;
        }

        return this.Name + " - " + categoryName;
    }

    /// <summary>
    /// The main category is checked first and the service Type second. Because the branches are
    /// if/else-if, only the matching main-category branch is tried. A Type with no case in that
    /// branch falls through to the final return.
    /// </summary>
    public int GetCategory(int mainCategory)
    {
        if (mainCategory == BizTalkCategories.SuspendedInstanceResumable)
        {
            if (this.Type == BizTalkCategories.Orchestration)
            {
                return BizTalkCategories.Orchestration_SuspendedInstanceResumable;
            }

            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_SuspendedInstanceResumable;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                return BizTalkCategories.SendPort_SuspendedInstanceResumable;
            }
        }
        else if (mainCategory == BizTalkCategories.SuspendedInstanceNotResumable)
        {
            // No orchestration case exists for the not-resumable or retrying main categories, so
            // an orchestration with either one gets 0.
            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_SuspendedInstanceNotResumable;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                return BizTalkCategories.SendPort_SuspendedInstanceNotResumable;
            }
        }
        else if (mainCategory == BizTalkCategories.Active)
        {
            if (this.Type == BizTalkCategories.Orchestration)
            {
                return BizTalkCategories.Orchestration_Active;
            }

            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_Active;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                return BizTalkCategories.SendPort_Active;
            }
        }
        else if (mainCategory == BizTalkCategories.Dehydrated)
        {
            if (this.Type == BizTalkCategories.Orchestration)
            {
                return BizTalkCategories.Orchestration_Dehydrated;
            }

            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_Dehydrated;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                return BizTalkCategories.SendPort_Dehydrated;
            }
        }
        else if (mainCategory == BizTalkCategories.Scheduled)
        {
            if (this.Type == BizTalkCategories.Orchestration)
            {
                return BizTalkCategories.Orchestration_Scheduled;
            }

            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_Scheduled;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                // Scheduled is the same os Dehydrated...
                return BizTalkCategories.SendPort_Dehydrated;
            }
        }
        else if (mainCategory == BizTalkCategories.Retrying)
        {
            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_Retrying;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                return BizTalkCategories.SendPort_Retrying;
            }
        }
        else if (mainCategory == BizTalkCategories.ReadyToRun)
        {
            if (this.Type == BizTalkCategories.Orchestration)
            {
                return BizTalkCategories.Orchestration_ReadyToRun;
            }

            if (this.Type == BizTalkCategories.ReceivePort)
            {
                return BizTalkCategories.ReceivePort_ReadyToRun;
            }

            if (this.Type == BizTalkCategories.SendPort)
            {
                return BizTalkCategories.SendPort_ReadyToRun;
            }
        }

        // 0 means no specific category. It covers an unrecognized main category and any Type
        // without a case in its branch, e.g. an orchestration with Retrying.
        return 0;
    }
}
