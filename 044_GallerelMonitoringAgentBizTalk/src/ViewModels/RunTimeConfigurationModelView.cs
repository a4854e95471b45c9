/*
 * Gathers the data for comparing runtime configuration across servers: application lists for
 * configuration files, installation folder files and pipeline component folder files, cumulative
 * update inventory, and file and mismatch counts per kind. ApplicationColSpan is the only computed
 * member and needs Servers set first.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class RunTimeConfigurationModelView
{
      /// <summary>
      /// Two fixed columns plus two per server, e.g. 3 servers give 2 + 6 = 8; reading it while
      /// Servers is null throws NullReferenceException.
      /// </summary>
      public int ApplicationColSpan => 2 + (Servers.Count * 2);

      public List<BizTalkApplicationRunTimeConfigurationViewModel> Applications { get; set; }

      public int ApplicationsAssembliesCount { get; set; }

      public List<BizTalkApplicationRunTimeConfigurationViewModel> BTConfigurationApplications { get; set; }

      public List<BizTalkApplicationRunTimeConfigurationViewModel> BTInstallationFolderFilesApplications { get; set; }

      public List<BizTalkApplicationRunTimeConfigurationViewModel> BTPipelineComponentFolderFilesApplications { get; set; }

      public string ConnectionString { get; set; }

      public List<ServerCumulativeUpdateInventory> CumulativeUpdates { get; set; }

      public string GroupName { get; set; }

      public bool IsCumulativeUpdatesCheckEnabled { get; set; }

      public int LatestCumulativeUpdateNumber { get; set; }

      public int NumberOfApplicationsMismatches { get; set; }

      public int NumberOfCumulativeUpdateMismatches { get; set; }

      public int NumberOfCumulativeUpdateServers { get; set; }

      /// <summary>
      /// The three file counts can only be set inside this assembly.
      /// </summary>
      public int NumberOfConfigFiles { get; internal set; }

      public int NumberOfConfigMismatches { get; set; }

      public int NumberOfInstallationFolderFiles { get; internal set; }

      public int NumberOfInstallationFolderFilesMismatches { get; set; }

      public int NumberOfPipelineComponentFolderFiles { get; internal set; }

      public int NumberOfPipelineComponentFolderFilesMismatches { get; set; }

      public int NumberOfResources { get; set; }

      public string ResourceName { get; set; }


      public List<Server> Servers { get; set; }
      /// <summary>
      /// Stored, not summed from the per-kind mismatch counts above.
      /// </summary>
      public int TotalNumberOfMismatches { get; set; }
}
