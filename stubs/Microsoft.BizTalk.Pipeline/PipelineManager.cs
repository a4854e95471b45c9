// Stand-in for Microsoft.BizTalk.PipelineOM.PipelineManager (BizTalk Server, not served): 044 only reads the version of its assembly.
namespace Microsoft.BizTalk.PipelineOM
{
    public class PipelineManager
    {
    }
}
