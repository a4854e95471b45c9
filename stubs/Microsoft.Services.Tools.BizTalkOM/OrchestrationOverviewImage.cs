// Stand-in for the orchestration renderer of the BizTalk documenter object model (not served): the renderer is not
// rebuilt; drawing an orchestration fails with NotSupportedException, and no ODX is read from the assembly.
using System;
using System.Drawing;
using Microsoft.BizTalk.ExplorerOM;

namespace Microsoft.Services.Tools.BizTalkOM
{
    public class OrchestrationOverviewImage
    {
        public OrchestrationOverviewImage(BtsOrchestration orchestration, string assemblyPath)
        {
            Orchestration = orchestration;
            AssemblyPath = assemblyPath;
        }

        public BtsOrchestration Orchestration { get; }

        public string AssemblyPath { get; }

        public string ArtifactData { get; set; }

        public Bitmap GetImage(bool expand) => throw new NotSupportedException("The orchestration renderer is not part of this stand-in: " + AssemblyPath);
    }
}
