/*
 * Gathers totals and per-application lists for comparing run-time configuration across the servers
 * in Servers. Mismatch counts for config, pipeline component folder and installation folder files
 * sit next to their file counts, and each area has its own application list.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class RunTimeConfigurationModelView
{
    /// <summary>
    /// Two fixed columns plus two per server, so three servers give 2 + 3 * 2 = 8. Servers must be
    /// set before this is read, or it throws.
    /// </summary>
    public int ApplicationColSpan => 2 + Servers.Count * 2;

    public string GroupName { get; set; }
    public string ResourceName { get; set; }
    public string ConnectionString { get; set; }
    public int TotalNumberOfMismatches { get; set; }

    public int NumberOfConfigMismatches { get; set; }
    public int NumberOfPipelineComponentFolderFilesMismatches { get; set; }
    public int NumberOfInstallationFolderFilesMismatches { get; set; }

    public int NumberOfApplicationsMismatches { get; set; }

    /// <summary>
    /// Only code in the same assembly can set these file counts.
    /// </summary>
    public int NumberOfConfigFiles { get; internal set; }
    public int NumberOfPipelineComponentFolderFiles { get; internal set; }
    public int NumberOfInstallationFolderFiles { get; internal set; }

    public int ApplicationsAssembliesCount { get; set; }
    public int NumberOfResources { get; set; }

    public List<Server> Servers { get; set; }

    public List<BizTalkApplicationRunTimeConfigurationViewModel> Applications { get; set; }
    public List<BizTalkApplicationRunTimeConfigurationViewModel> BTConfigurationApplications { get; set; }
    public List<BizTalkApplicationRunTimeConfigurationViewModel> BTPipelineComponentFolderFilesApplications { get; set; }
    public List<BizTalkApplicationRunTimeConfigurationViewModel> BTInstallationFolderFilesApplications { get; set; }
}
