/*
 * Builds the list of monitoring categories, each pairing an id from BizTalkCategories with a
 * display name and a description. Eleven resource categories always come first. The flag then
 * chooses between instance-state categories split into receive port, send port and orchestration
 * sets, and a single unsplit set. Every call creates a new list and new Category objects, so
 * changing one result never affects another.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public static class CategoriesHelper
    {
        /// <summary>
        /// With the flag set, the result has 31 categories (11 base plus 20). Without it, the
        /// result has 18 (11 base plus 7).
        /// </summary>
        public static List<Gallerel.Libraries.Contracts.DataContracts.Category> CreateCategories(bool suspendedInstancesByService)
        {
            // The order in this initializer is the order of the returned list, and the
            // instance-state categories chosen below are appended after these eleven.
            List<Gallerel.Libraries.Contracts.DataContracts.Category> categories = new List<Category>()
            {
                new Category()
                {
                    // The agent's own status category, kept apart from the BizTalk artifact
                    // categories that follow it.
                    CategoryId = BizTalkCategories.GallerelAgent,
                    Name = "Gallerel Agent",
                    Description = "Category to simplify the monitoring the internal status of the Gallerel Agent"
                },
                new Category()
                {
                    CategoryId = BizTalkCategories.SendPort,
                    Name = "Send Port",
                    Description = "A send port is the AssemblyLocations to which Microsoft® BizTalk® Server sends messages or from which BizTalk Server receives messages. It also provides the technology that BizTalk Server uses to implement the communication action. The name of the port uniquely identifies the AssemblyLocations."
                },
                new Category()
                {
                CategoryId = BizTalkCategories.SendPortGroup,
                    Name = "Send Port Group",
                    Description = "A send port group is a named collection of send ports that BizTalk Server can use to send the same message to multiple destinations in one configuration."
                },
                new Category()
                {
                CategoryId = BizTalkCategories.ReceiveLocation,
                    Name = "Receive Location",
                    Description = "A Receive Location is defined as a specific address at which inbound documents arrive combined with a BizTalk pipeline that processes the messages received at that address. For more information, see Managing Receive Locations."
                },
                new Category()
                {
                CategoryId = BizTalkCategories.Orchestration,
                    Name = "Orchestration",
                    Description = "An orchestration is designed by using Orchestration Designer and is deployed to the BizTalk group under which it appears in the Administration console"
                },
                new Category()
                {
                CategoryId = BizTalkCategories.HostInstance,
                    Name = "Host Instance",
                    Description = "A host instance is the process where the message processing, receiving, and transmitting occurs. You install a host instance on each server running BizTalk Server that has one or more hosts mapped to that server."
                },
                new Category()
                {
                CategoryId = BizTalkCategories.Application,
                    Name = "Application",
                    Description = "An application is a logical grouping of the BizTalk Server design-time artifacts, messaging components and other related items such as policies."
                },
                new Category()
                {
                CategoryId = BizTalkCategories.Pipeline,
                    Name = "Pipeline",
                    Description = "Pipelines are a component of Microsoft BizTalk Server that provides an implementation of the Pipes and Filters integration pattern."
                },
                new Category()
                {
                CategoryId = BizTalkCategories.HealthCheck,
                    Name = "Health Check",
                    Description = "Health Check resources are queries regarding the health of the BizTalk such as Orphaned DTA Service Instances, Messages without ref count and Messages with negative ref count."
                },
                new Category()
                {
                    CategoryId = BizTalkCategories.Tracking,
                    Name = "Tracking",
                    Description = "Tracking can be enabled, disabled or listed."
                },
                new Category()
                {
                    CategoryId = BizTalkCategories.Group,
                    Name = "Group",
                    Description = "BizTalk groups."
                },
            };

            // The split set has seven receive port, seven send port and six orchestration
            // categories. The orchestration set has no not-resumable entry, so it goes straight
            // from resumable suspended to active.
            if (suspendedInstancesByService)
            {
                // The receive port block runs from here to Scheduled, then the send port block,
                // then the orchestration block. Each display name ends with its artifact kind, so
                // the three otherwise similar sets can be told apart.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_SuspendedInstanceResumable,
                    Name = "Suspended instance(s) (resumable) - Receive Port",
                    Description = "Suspended instances can be terminated or resumed."
                });

                // The not-resumable counterpart for receive ports; its description matches the
                // send port and unsplit not-resumable entries.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_SuspendedInstanceNotResumable,
                    Name = "Suspended instance(s) (not resumable) - Receive Port",
                    Description = "These instances are only used for tracing and aids the troubleshooting process. The service instance associated with the message is suspended, and cannot be resumed."
                });

                // Shares its description with the other active categories; only the id and the
                // name suffix tie it to receive ports.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_Active,
                    Name = "Active instance(s) - Receive Port",
                    Description = "Running instances at the time of evaluation. This value changes constantly. A high number is an indication of a large workload."
                });

                // Its description is an empty string, as is the send port dehydrated entry's; only
                // the orchestration and unsplit dehydrated categories carry text.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_Dehydrated,
                    Name = "Dehydrated orchestration instance(s) - Receive Port",
                    Description = ""
                });

                // The receive port retrying description speaks of re-receiving through a receive
                // port that has a service window set.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_Retrying,
                    Name = "Retrying instance(s) - Receive Port",
                    Description = "The message is waiting to be re-received by a receive port that has a service window set."
                });

                // The ready-to-run description is the same text in all four ready-to-run
                // categories, split and unsplit.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_ReadyToRun,
                    Name = "Ready to run instance(s) - Receive Port",
                    Description = "A service instance that has been activated but has not yet started running, typically due to temporary unavailability of resources, such as a heavy processing load on the server."
                });

                // The last receive port entry; the send port block that follows repeats the same
                // seven states in the same order.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReceivePort_Scheduled,
                    Name = "Scheduled instance(s) - Receive Port",
                    Description = "The message is waiting to be sent by a send port that has a service window set."
                });

                // The send port block starts here, with the resumable suspended state, as the
                // receive port block did.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_SuspendedInstanceResumable,
                    Name = "Suspended instance(s) (resumable) - Send Port",
                    Description = "Suspended instances can be terminated or resumed."
                });

                // The send port counterpart of the not-resumable categories; the orchestration
                // block has no such entry.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_SuspendedInstanceNotResumable,
                    Name = "Suspended instance(s) (not resumable) - Send Port",
                    Description = "These instances are only used for tracing and aids the troubleshooting process. The service instance associated with the message is suspended, and cannot be resumed."
                });

                // Reports running send port instances at evaluation time, and its description
                // matches the other active entries.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_Active,
                    Name = "Active instance(s) - Send Port",
                    Description = "Running instances at the time of evaluation. This value changes constantly. A high number is an indication of a large workload."
                });

                // The send port dehydrated entry, also added with an empty description.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_Dehydrated,
                    Name = "Dehydrated orchestration instance(s) - Send Port",
                    Description = ""
                });

                // The send port retrying text refers to re-sending and, unlike the receive port
                // entry, mentions no service window.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_Retrying,
                    Name = "Retrying instance(s) - Send Port",
                    Description = "The message is waiting to re-send by a send port."
                });

                // Ready to run for send ports, with the description shared by all ready-to-run
                // categories.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_ReadyToRun,
                    Name = "Ready to run instance(s) - Send Port",
                    Description = "A service instance that has been activated but has not yet started running, typically due to temporary unavailability of resources, such as a heavy processing load on the server."
                });

                // The last send port entry; the orchestration block follows with six entries.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SendPort_Scheduled,
                    Name = "Scheduled instance(s) - Send Port",
                    Description = "The message is waiting to be sent by a send port that has a service window set."
                });

                // The orchestration block starts here, and after this entry the block goes
                // directly to active.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Orchestration_SuspendedInstanceResumable,
                    Name = "Suspended instance(s) (resumable) - Orchestration",
                    Description = "Suspended instances can be terminated or resumed."
                });

                // Active orchestration instances, with the description shared by the other active
                // categories.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Orchestration_Active,
                    Name = "Active instance(s) - Orchestration",
                    Description = "Running instances at the time of evaluation. This value changes constantly. A high number is an indication of a large workload."
                });

                // This dehydrated entry carries the full description text, the same text as the
                // unsplit Dehydrated category.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Orchestration_Dehydrated,
                    Name = "Dehydrated orchestration instance(s) - Orchestration",
                    Description = "The orchestration instance is idle and not in memory. Dehydrated is essentially the same state as Retrying, but it relates to an orchestration instead of to a message port. A Dehydrated orchestration typically is reactivated when it receives a message."
                });

                // The orchestration retrying text mentions re-sending by the orchestration under a
                // service window.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Orchestration_Retrying,
                    Name = "Retrying instance(s) - Orchestration",
                    Description = "The message is waiting to be re-send by the Orchestration that has a service window set."
                });

                // Ready to run for orchestrations, with the description shared by all ready-to-run
                // categories.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Orchestration_ReadyToRun,
                    Name = "Ready to run instance(s) - Orchestration",
                    Description = "A service instance that has been activated but has not yet started running, typically due to temporary unavailability of resources, such as a heavy processing load on the server."
                });

                // The last category in the split set; the scheduled description is the same in all
                // four scheduled entries.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Orchestration_Scheduled,
                    Name = "Scheduled instance(s) - Orchestration",
                    Description = "The message is waiting to be sent by a send port that has a service window set."
                });
            }
            else
            {
                // Without the flag, this set of seven instance-state categories is not tied to any
                // artifact kind and uses the ids without a prefix.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SuspendedInstanceResumable,
                    Name = "Suspended instance(s) (resumable)",
                    Description = "Suspended instances can be terminated or resumed."
                });

                // The unsplit not-resumable category; there is one here even though the split
                // orchestration set has none.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.SuspendedInstanceNotResumable,
                    Name = "Suspended instance(s) (not resumable)",
                    Description = "These instances are only used for tracing and aids the troubleshooting process. The service instance associated with the message is suspended, and cannot be resumed."
                });

                // Active instances across all artifact kinds, with the same description as the
                // split active entries.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Active,
                    Name = "Active instance(s)",
                    Description = "Running instances at the time of evaluation. This value changes constantly. A high number is an indication of a large workload."
                });

                // The unsplit dehydrated category, carrying the same text as the orchestration
                // dehydrated entry.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Dehydrated,
                    Name = "Dehydrated orchestration instance(s)",
                    Description = "The orchestration instance is idle and not in memory. Dehydrated is essentially the same state as Retrying, but it relates to an orchestration instead of to a message port. A Dehydrated orchestration typically is reactivated when it receives a message."
                });

                // Retrying instances across all kinds; its wording follows the send port
                // service-window case.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Retrying,
                    Name = "Retrying instance(s)",
                    Description = "The message is waiting to be re-send by a send port that has a service window set."
                });

                // Ready to run across all kinds, using the description shared by every
                // ready-to-run category.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.ReadyToRun,
                    Name = "Ready to run instance(s)",
                    Description = "A service instance that has been activated but has not yet started running, typically due to temporary unavailability of resources, such as a heavy processing load on the server."
                });

                // The last category in the unsplit set, matching the order of the states in each
                // split block.
                categories.Add(new Category()
                {
                    CategoryId = BizTalkCategories.Scheduled,
                    Name = "Scheduled instance(s)",
                    Description = "The message is waiting to be sent by a send port that has a service window set."
                });
            }

            // Returns the list built in this call: the eleven base entries first, then whichever
            // instance-state set the flag selected.
            return categories;
        }
    }
}
