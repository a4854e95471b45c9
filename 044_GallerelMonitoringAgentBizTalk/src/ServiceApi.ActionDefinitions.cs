/*
 * Builds the list of actions offered for one kind of monitored BizTalk resource, choosing the set
 * by an exact match of the filter string against fixed case labels. Five Field descriptors are
 * created at the start of each call, and the same instances are placed into the Fields of every
 * action that needs them, so actions in one returned list share those objects. Each case appends
 * its actions in a fixed order, and three cases insert a history action only when the settings
 * enable the monitor agent database. A filter that matches no label, null included, yields an
 * empty list. The method is static, reads no instance state and builds fresh objects on every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using Microsoft.EnterpriseSingleSignOn.Interop;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        /// <summary>
        /// Returns a new list on every call, never null. The settings argument is dereferenced only
        /// in the Group case and the two suspended-instance cases, so a null settings object throws
        /// NullReferenceException there but passes unnoticed for every other filter. Matching is
        /// ordinal and case-sensitive: "Group" selects the Group actions, while "group" or "Group "
        /// selects nothing and returns an empty list.
        /// </summary>
        public static List<Action> BuildActionsList(string filter, Models.ExtendedServiceSettings _settings)
        {
            // Along with categoryName and applicationName, this field is in the Fields of every
            // action built below, in every case, so every action carries these three values. Every
            // field here is of FieldType.Hidden, and the Description text is the only
            // human-readable label each one has.
            var resourceName = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.Hidden,
                Description = "Name of the resource"
            };

            // Shared by reference. The same Field object ends up in dozens of Fields collections
            // within one returned list, so setting a property on it after the call, such as its
            // Description, changes it for every action that lists it.
            var categoryName = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.Hidden,
                Description = "Name of the category"
            };

            // Always the third entry in each Fields collection. Callers that read fields by
            // position get resourceName, categoryName and applicationName first in every action,
            // then userIdentity or currentPage when present.
            var applicationName = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.Hidden,
                Description = "Name of the application"
            };

            // Appears only in actions whose Method is POST, and every POST action in this method
            // includes it. No GET action carries it. A new POST action should list it too to match
            // the other state-changing actions.
            var userIdentity = new Field
            {
                Name = "userIdentity",
                FieldType = FieldType.Hidden,
                Description = "Name of the end-user performing the Action"
            };

            // The variable is named currentPage but the field's Name is "page", and Name is the
            // value attached to the action. Only the five ManageInstances actions, one in each of
            // the Active, Scheduled, Ready to run, Retrying and Dehydrated cases, include it.
            var currentPage = new Field
            {
                Name = "page",
                FieldType = FieldType.Hidden,
                Description = "On the page where to start to list"
            };

            // Starts empty. If the switch matches no label, it is returned as is, so the caller
            // sees an empty list rather than an exception for an unknown resource kind.
            List<Action> oActions = new();

            // No default section exists. Any string not listed, null included, skips every case
            // and leaves the list empty. Several case groups stack labels so that variants of one
            // resource kind share a single block.
            switch (filter)
            {
                // Group yields five actions, or six when the monitor agent database is enabled.
                // All use GET and none carries userIdentity.
                case "Group":
                    // The Name "Details" recurs in the Host Instance, Send Port, Send Port Group,
                    // Orchestration, Receive Location, Health Check and Application cases with a
                    // different ActionId each time. Within one list, Name alone does not identify
                    // an action across resource kinds; ActionId does.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("C7867903-B496-4B8B-B49C-EC95E37ECE63"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Detailed information about this BizTalk Group",
                        Method = "GET",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName
                        ]
                    });

                    // The Name GroupHostInstancesAudit is used only in this case, so this action
                    // appears only when the filter is exactly "Group".
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("93704D6F-34DA-4EBC-9CAD-B52128292A97"),
                            DisplayName = "Host Instances Audit",
                            Name = "GroupHostInstancesAudit",
                            Description = "Display audit information about Host Instances for this BizTalk Group",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Host Instance also offers an action named BizTalkGroupInformation, but with
                    // its own ActionId and the DisplayName "Group". Both therefore share a Name
                    // while showing different labels.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("01DD6519-5172-42C5-B812-96F28958BF12"),
                            DisplayName = "Group overview",
                            Name = "BizTalkGroupInformation",
                            Description = "Display an informational overview about this BizTalk Group including artifacts that are not operational",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // The Application case also uses the Name InstanceInformationOverview, under a
                    // separate ActionId and with a description scoped to one application instead
                    // of the whole group.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("BA6859DF-E7B6-42C0-9AD0-F76566989DEA"),
                            DisplayName = "Instance overview",
                            Name = "InstanceInformationOverview",
                            Description = "Instance overview for the entire BizTalk Group",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Uses the same Name as the Manage suspended instances actions in the two
                    // suspended-instance cases, but its own ActionId. Despite the paginated
                    // wording, its Fields omit currentPage, which only the ManageInstances actions
                    // carry.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("A56C6B22-399A-4B78-ADF8-9D27A0D2AE32"),
                            DisplayName = "Manage suspended instances",
                            Name = "SuspendedInstances",
                            Description = "Get a paginated list of suspended messages for selected BizTalk application",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Read on every call. Changing UseMonitorAgentDatabase takes effect the next
                    // time the list is built. When it is false the Group list stops at five
                    // entries; when true the history action becomes the sixth and last.
                    if (_settings.UseMonitorAgentDatabase)
                    {
                        // Here the history action comes last. In the two suspended-instance cases,
                        // the equivalent action is inserted second, directly after Manage
                        // suspended instances.
                        oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("5C59D3FC-48EB-44E8-9B45-23F38B20D05A"),
                                DisplayName = "Suspended instances history",
                                Name = "SuspendedInstancesHistory",
                                Description = "View suspended instances history",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );
                    }

                    // Each non-empty switch section must end in break (or another jump), because
                    // C# forbids falling through into the next case. Removing one is a compile
                    // error, not a silent merge of action sets.
                    break;

                // Host Instance yields five actions: three POST actions (Start, Stop, Restart)
                // that carry userIdentity, then two GET actions.
                case "Host Instance":
                    // Start for a host instance. Send Port, Send Port Group and Orchestration each
                    // have an action with the same Name and DisplayName but a different ActionId,
                    // so the ActionId tells which resource kind it was built for.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("4732f65d-5420-462c-8267-0c9ecacbdb5e"),
                        DisplayName = "Start",
                        Name = "Start",
                        Description = "Start the resource",
                        Method = "POST",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName,
                            userIdentity
                        ]
                    });

                    // Stop mirrors Start, with the same four fields including userIdentity and the
                    // POST verb. Only the ActionId, Name, DisplayName and Description differ.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("71374979-81fa-47a2-a1f5-cf990129a565"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Restart appears only in this case. No other resource kind in the switch
                    // offers it.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("E850F0D4-12D8-49C9-BCA9-4A30A3CA4635"),
                            DisplayName = "Restart",
                            Name = "Restart",
                            Description = "Restart the Host Instance",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // The first GET action in this case. From here on, the Fields lists drop
                    // userIdentity and hold only the three identifying fields.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("abf00286-f062-40aa-af3e-5e4a3e377120"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display additional information about selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Shares the Name BizTalkGroupInformation with the Group case's Group overview
                    // action. The DisplayName here is "Group", so the same Name shows a different
                    // label depending on which filter built the list.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("C2F13E9A-C3E4-4B16-BD17-2EFF67C7CD64"),
                            DisplayName = "Group",
                            Name = "BizTalkGroupInformation",
                            Description = "Display additional information about BizTalk Group",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Ends the Host Instance list at five entries. No setting changes this count.
                    break;

                // Send Port yields six actions in this order: Start, Stop, Enlist and Unenlist as
                // POST with userIdentity, then Details and Tracking as GET.
                case "Send Port":
                    // Its ActionId differs from the Start actions in the Host Instance, Send Port
                    // Group and Orchestration cases, even though Name, DisplayName, Description
                    // and Fields are identical.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("9a28fcfd-6e35-48cb-b40d-36edada57afd"),
                        DisplayName = "Start",
                        Name = "Start",
                        Description = "Start the resource",
                        Method = "POST",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName,
                            userIdentity
                        ]
                    });

                    // Stop for a send port. It sits at index 1 of the returned list, directly
                    // after Start.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("8bed3b5a-f6f6-43de-9f8b-fb2fe2180141"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );
                    // Enlist is offered for send ports, send port groups and orchestrations, but
                    // not for host instances or receive locations.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("c44f0a29-2623-4822-9090-079f59144e65"),
                            DisplayName = "Enlist",
                            Name = "Enlist",
                            Description = "Enlist the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Unenlist completes the four POST actions in this case. Each of them lists
                    // userIdentity as its fourth field.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("b44fd2c1-5957-4371-a10b-1c6280b749be"),
                            DisplayName = "Unenlist",
                            Name = "Unenlist",
                            Description = "Unenlist the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Details for a send port. It uses a different ActionId from the Details
                    // action of the Send Port Group case, which has the same description text.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("ac12ac40-273a-4c48-abc5-67bdf32d1ebc"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display additional information about selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Send Port, Orchestration and Receive Location each offer a Tracking action,
                    // each with its own ActionId. Send Port Group has none. Although the
                    // description speaks of editing, the Method is GET.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("ac12ac40-1732-4c48-abc5-67bdf32d1ebc"),
                            DisplayName = "Tracking",
                            Name = "Tracking",
                            Description = "Edit tracking for the selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Ends the Send Port list at six entries, index 0 through 5.
                    break;

                // Send Port Group yields the same first five actions as Send Port (Start, Stop,
                // Enlist, Unenlist, Details) but no Tracking, so its list has five entries.
                case "Send Port Group":
                    // A distinct ActionId keeps this Start apart from the send port one, although
                    // every other property is the same.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("4409fe79-0c88-4efc-8749-c071220d6591"),
                        DisplayName = "Start",
                        Name = "Start",
                        Description = "Start the resource",
                        Method = "POST",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName,
                            userIdentity
                        ]
                    });

                    // Stop at index 1, again with userIdentity as the fourth field like every POST
                    // action in this method.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("0b79a4e2-d873-4385-a91c-1628bb439d25"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );
                    // Enlist for a send port group.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("aa36c22a-f024-4d82-a76d-83fb499fb866"),
                            DisplayName = "Enlist",
                            Name = "Enlist",
                            Description = "Enlist the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Unenlist for a send port group, the last POST action before the GET Details
                    // action.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("cb1bcb59-6823-4216-a148-fe46aa4883de"),
                            DisplayName = "Unenlist",
                            Name = "Unenlist",
                            Description = "Unenlist the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // The only GET action in this case, so the list ends with one read action
                    // after four POST actions.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("25c93db6-0e30-4538-9c38-ef61305951ff"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display additional information about selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Ends the Send Port Group list at five entries.
                    break;

                // Orchestration matches Send Port action for action: four POST actions, then
                // Details and Tracking, six entries in all, each with its own ActionId.
                case "Orchestration":

                    // Start for an orchestration, at index 0. Orchestrations have no Restart
                    // action; only host instances do.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("1675f9ad-01e6-42c8-8ba9-be1b9e41d6b4"),
                        DisplayName = "Start",
                        Name = "Start",
                        Description = "Start the resource",
                        Method = "POST",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName,
                            userIdentity
                        ]
                    });

                    // Stop for an orchestration.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("7f7cce6a-4414-4b78-b8cb-5af6d58d10a9"),
                            DisplayName = "Stop",
                            Name = "Stop",
                            Description = "Stop the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );
                    // Enlist for an orchestration.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("9d93f08f-e79f-419b-82ed-dc5bbdc60644"),
                            DisplayName = "Enlist",
                            Name = "Enlist",
                            Description = "Enlist the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Unenlist for an orchestration, the last of the four state-changing entries.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("fef7cd20-50cb-4c9b-b0a2-0dafde32153e"),
                            DisplayName = "Unenlist",
                            Name = "Unenlist",
                            Description = "Unenlist the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Details for an orchestration. Fields are the three identifying fields only.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("4aba7022-10e8-4574-ba53-e03db6d16f13"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display additional information about selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Tracking for an orchestration. Its ActionId is written in upper-case hex
                    // while others use lower case; Guid.Parse is case-insensitive, so this has no
                    // effect on the parsed value.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("CDA0D70F-F068-4E13-9F63-2742653C76FD"),
                            DisplayName = "Tracking",
                            Name = "Tracking",
                            Description = "Edit tracking for the selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Ends the Orchestration list at six entries.
                    break;


                // Receive Location yields four actions: Enable and Disable as POST with
                // userIdentity, then Details and Tracking as GET. It has no Start, Stop, Enlist or
                // Unenlist.
                case "Receive Location":
                    // The Pipeline case also uses the Name "Enable" for a different operation,
                    // with the DisplayName "Set default tracking". The ActionId separates the two.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("ed93ec76-6af2-4c72-9177-9e69f9560138"),
                        DisplayName = "Enable",
                        Name = "Enable",
                        Description = "Enable the resource",
                        Method = "POST",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName,
                            userIdentity
                        ]
                    });

                    // Disable is the counterpart of Enable and appears only in this case.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("e411c219-7c73-4480-a692-ff625469a5ac"),
                            DisplayName = "Disable",
                            Name = "Disable",
                            Description = "Disable the resource",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Details for a receive location, at index 2 of this list.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("a17f384f-6927-445a-afcf-d4cb9647b51e"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display additional information about selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Unlike the Tracking actions for send ports and orchestrations, this one's
                    // description targets the receive port that owns the location, not the
                    // location itself.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("ac12ac40-9999-4c48-abc5-67bdf32d1ebc"),
                            DisplayName = "Tracking",
                            Name = "Tracking",
                            Description = "Edit tracking for the receive port of the selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );
                    // Ends the Receive Location list at four entries.
                    break;

                // The three not-resumable labels share one block, allowed because the first two
                // sections are empty. Each of the three strings yields the same actions: three by
                // default, or four with the monitor agent database.
                case "Suspended instance(s) (not resumable) - Send Port":
                // Like the line above, this label has no body of its own and runs the shared block
                // below.
                case "Suspended instance(s) (not resumable) - Receive Port":
                // The plain label without a port suffix builds the same list as the two suffixed
                // variants above.
                case "Suspended instance(s) (not resumable)":
                    // Always the first entry for suspended instances. Its ActionId differs from
                    // the Manage suspended instances action in the resumable block and from the
                    // one in the Group case.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("57897270-8241-1111-A359-A7302724F52C"),
                        DisplayName = "Manage suspended instances",
                        Name = "SuspendedInstances",
                        Description = "Get a paginated list of suspended messages for selected BizTalk application",
                        Method = "GET",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName
                        ]
                    });

                    // When true, the history action is inserted at index 1. Terminate all then
                    // moves from index 1 to 2, and Edit thresholds from 2 to 3, so callers should
                    // not rely on fixed positions.
                    if (_settings.UseMonitorAgentDatabase)
                    {
                        // History for the not-resumable case, with the same Name and Fields as the
                        // other two history actions but its own ActionId.
                        oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("E6C213AB-8919-4850-A092-985DBD0833C2"),
                                DisplayName = "Suspended instances history",
                                Name = "SuspendedInstancesHistory",
                                Description = "View suspended instances history",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );
                    }

                    // This action lists the same fields as the resumable block's Terminate all,
                    // including applicationName and userIdentity. A client can only send the fields
                    // an action declares.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("fd6d00cd-927f-1234-be10-8c74d7571901"),
                            DisplayName = "Terminate all",
                            Name = "TerminateAllInstances",
                            Description = "Terminate all suspended instances for selected BizTalk application.",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Edit thresholds comes last in this case. The not-resumable block offers no
                    // Resume all, which is the only action the resumable block adds beyond this
                    // set.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("7245AABD-8494-4633-8EE6-13683FE82D04"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application.",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // Ends the not-resumable list at three or four entries, depending on the
                    // setting.
                    break;

                // The four resumable labels share one block. Any of them builds four actions by
                // default, or five with the monitor agent database.
                case "Suspended instance(s) (resumable) - Orchestration":
                // No body of its own; it shares the block that follows.
                case "Suspended instance(s) (resumable) - Send Port":
                // No body of its own; it shares the block that follows.
                case "Suspended instance(s) (resumable) - Receive Port":
                // The unsuffixed label builds the same list as the three suffixed variants above
                // it.
                case "Suspended instance(s) (resumable)":
                    // First entry for resumable suspended instances, with no currentPage field.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("57897270-8241-4286-A359-A7302724F52C"),
                        DisplayName = "Manage suspended instances",
                        Name = "SuspendedInstances",
                        Description = "Get a paginated list of suspended messages for selected BizTalk application",
                        Method = "GET",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName
                        ]
                    });

                    // With the setting off, the order is Manage suspended instances, Terminate
                    // all, Resume all, Edit thresholds. With it on, history becomes index 1 and
                    // each later action shifts down by one.
                    if (_settings.UseMonitorAgentDatabase)
                    {
                        // History for the resumable case, again with a separate ActionId from the
                        // Group and not-resumable history actions.
                        oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("7CF5A586-D6A8-4260-A42D-3D5FA4045EA3"),
                                DisplayName = "Suspended instances history",
                                Name = "SuspendedInstancesHistory",
                                Description = "View suspended instances history",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );
                    }

                    // Terminate all here has Fields identical to the not-resumable block's
                    // Terminate all, including userIdentity, but a different ActionId.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("fd6d00cd-927f-4553-be10-8c74d7571901"),
                            DisplayName = "Terminate all",
                            Name = "TerminateAllInstances",
                            Description = "Terminate all suspended instances for selected BizTalk application",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Present only in the resumable block, so only filters naming resumable
                    // instances offer Resume all.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("84e2c577-4b2b-4741-bcaf-ccf57635fc61"),
                            DisplayName = "Resume all",
                            Name = "ResumeAllInstances",
                            Description = "Resume all suspended instances for selected BizTalk application",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Edit thresholds, the last entry here, a GET action without userIdentity.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("fd6d00cd-927f-0202-bebe-8c74d7571901"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // Ends the resumable list at four or five entries.
                    break;
                // Health Check yields two GET actions and depends on no setting.
                case "Health Check":
                    // Details for a health check, with a shorter description than the other
                    // Details actions.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("A4BFE0E5-158F-44F1-8897-B887BCC9D84F"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "View resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Named "Edit" like the Edit thresholds actions, but with the DisplayName
                    // "Edit", so one Name covers both threshold editing and health check
                    // management depending on the filter.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("69AD86D7-9428-45D2-8019-A714A1707AAC"),
                            DisplayName = "Edit",
                            Name = "Edit",
                            Description = "Manage resource.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Ends the Health Check list at two entries.
                    break;

                // Tracking as a filter yields a single GET action. It is distinct from the
                // Tracking actions added under Send Port, Orchestration and Receive Location.
                case "Tracking":
                    // The Name "List" is used only in this case.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("2F72BE80-E7A7-44E7-AFE5-7FDDA66DF376"),
                            DisplayName = "Manage tracking",
                            Name = "List",
                            Description = "Manage current tracking settings.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );
                    // Ends the Tracking list at one entry.
                    break;

                // Active, Scheduled, Ready to run, Retrying and Dehydrated all build the same
                // three actions in the same order: ManageInstances with a page field, Edit
                // thresholds, and Suspend all. Only ActionId, DisplayName and Description differ
                // between them.
                case "Active instance(s)":
                    // One of only five actions that include the "page" field, as the fourth entry
                    // after the three identifying fields.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("94B04CEF-5785-4F32-B335-41D8AFB7C052"),
                            DisplayName = "Manage active instances",
                            Name = "ManageInstances",
                            Description = "Get a paginated list of active messages for selected BizTalk application.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                currentPage
                            ]
                        }
                    );

                    // Edit thresholds for active instances, at index 1 between the GET listing and
                    // the POST Suspend all.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("fd6d00cd-927f-0303-eeee-8c74d7571901"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application.",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // The only POST action for active instances, so it is the only one here that
                    // carries userIdentity.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("E50EB22E-1641-4741-98FB-B5C0CABE4246"),
                            DisplayName = "Suspend all",
                            Name = "SuspendAllInstances",
                            Description = "Suspend all instances for selected BizTalk application.",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Ends the Active list at three entries.
                    break;

                // Same three-action pattern as Active, built for scheduled instances.
                case "Scheduled instance(s)":
                    // ManageInstances for scheduled instances, carrying "page" as its fourth
                    // field.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("A4C750FE-9F15-44F9-8B9E-2D60CC8764BC"),
                            DisplayName = "Manage scheduled instances",
                            Name = "ManageInstances",
                            Description = "Get a paginated list of scheduled messages for the selected BizTalk application.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                currentPage
                            ]
                        }
                    );

                    // Edit thresholds for scheduled instances.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("69C2980D-7719-489E-A606-95DB639AB65A"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application.",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // Suspend all for scheduled instances, with the same four fields as every
                    // other Suspend all action.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("97F90690-C155-4E4B-8F67-79F14FE4207F"),
                            DisplayName = "Suspend all",
                            Name = "SuspendAllInstances",
                            Description = "Suspend all instances for selected BizTalk application.",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Ends the Scheduled list at three entries.
                    break;

                // Same three-action pattern, built for ready-to-run instances.
                case "Ready to run instance(s)":
                    // ManageInstances for ready-to-run instances, at index 0 with the "page"
                    // field.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("B597BBFE-C378-4EEC-81EC-0375674C640E"),
                            DisplayName = "Manage ready to run instances",
                            Name = "ManageInstances",
                            Description = "Get a paginated list of ready to run messages for selected BizTalk application.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                currentPage
                            ]
                        }
                    );

                    // Edit thresholds for ready-to-run instances.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("9C7BA219-E940-4D48-B7D5-D31388365784"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application.",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // Suspend all for ready-to-run instances, the last entry of this case.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("419543B4-FD74-4D2E-A96F-C0B7FCB4B016"),
                            DisplayName = "Suspend all",
                            Name = "SuspendAllInstances",
                            Description = "Suspend all instances for selected BizTalk application",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );
                    // Ends the Ready to run list at three entries.
                    break;

                // Same three-action pattern, built for retrying instances.
                case "Retrying instance(s)":
                    // ManageInstances for retrying instances, with the "page" field.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("40386AFF-6DA2-401E-BC94-98C3F40A32DA"),
                            DisplayName = "Manage retrying instances",
                            Name = "ManageInstances",
                            Description = "Get a paginated list of retrying messages for selected BizTalk application.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                currentPage
                            ]
                        }
                    );

                    // Edit thresholds for retrying instances.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("D2CE0246-112D-4E4E-82FF-7865F5CCF776"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application.",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // Suspend all for retrying instances, the only POST action of this case.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("4DE41A53-6084-4312-804F-B89950068CCA"),
                            DisplayName = "Suspend all",
                            Name = "SuspendAllInstances",
                            Description = "Suspend all instances for selected BizTalk application",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Ends the Retrying list at three entries.
                    break;

                // Same three-action pattern, built for dehydrated orchestration instances.
                case "Dehydrated orchestration instance(s)":
                    // ManageInstances for dehydrated instances, the fifth and last action in the
                    // method to include the "page" field.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("B975AE08-FD2A-41E8-AA4F-633F5D06DC81"),
                            DisplayName = "Manage dehydrated instances",
                            Name = "ManageInstances",
                            Description = "Get a paginated list of dehydrated messages for selected BizTalk application.",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                currentPage
                            ]
                        }
                    );

                    // Edit thresholds for dehydrated instances.
                    oActions.Add(new Action()
                            {
                                ActionId = Guid.Parse("E33A6592-FF19-467B-B7C3-3B2DF4F58B6E"),
                                DisplayName = "Edit thresholds",
                                Name = "Edit",
                                Description = "Edit threshold configuration for BizTalk application.",
                                Method = "GET",
                                Fields =
                                [
                                    resourceName,
                                    categoryName,
                                    applicationName
                                ]
                            }
                        );

                    // Suspend all for dehydrated instances.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("50B7BEFE-E777-4F77-AA4B-88B87718F3D7"),
                            DisplayName = "Suspend all",
                            Name = "SuspendAllInstances",
                            Description = "Suspend all instances for selected BizTalk application",
                            Method = "POST",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName,
                                userIdentity
                            ]
                        }
                    );

                    // Ends the Dehydrated list at three entries.
                    break;

                // Pipeline yields one POST action and no Details or other GET action.
                case "Pipeline":
                    // The Name "Enable" matches Receive Location's Enable action, so only the
                    // ActionId distinguishes the pipeline tracking operation from enabling a
                    // receive location.
                    oActions.Add(new Action()
                    {
                        ActionId = Guid.Parse("0B3525E3-2C19-46CC-BF15-97F212A0EC70"),
                        DisplayName = "Set default tracking",
                        Name = "Enable",
                        Description = "Enable only 'Port start and end events' and 'Message send and receive events' tracking settings for the pipeline (Recommended default setting)",
                        Method = "POST",
                        Fields =
                        [
                            resourceName,
                            categoryName,
                            applicationName,
                            userIdentity
                        ]
                    });
                    // Ends the Pipeline list at a single entry.
                    break;
                // Application yields two GET actions, neither carrying userIdentity.
                case "Application":
                    // Details for an application, the first of the two entries.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("AD51ECBD-4873-43D0-A095-7752358FE1F5"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Display additional information about selected resource",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Same Name as the Group case's Instance overview, narrowed by its description
                    // to one application, with a different ActionId.
                    oActions.Add(new Action()
                        {
                            ActionId = Guid.Parse("3EEE97B7-3662-4207-A41B-444160413DCA"),
                            DisplayName = "Instance overview",
                            Name = "InstanceInformationOverview",
                            Description = "Instance overview for this Application",
                            Method = "GET",
                            Fields =
                            [
                                resourceName,
                                categoryName,
                                applicationName
                            ]
                        }
                    );

                    // Ends the Application list at two entries.
                    break;
            }


            // Whatever case ran, or none, the list goes to the caller as is. The caller may add or
            // remove entries without affecting later calls, but the Field objects inside are
            // shared among that list's actions.
            return oActions;
        }
    }
}
