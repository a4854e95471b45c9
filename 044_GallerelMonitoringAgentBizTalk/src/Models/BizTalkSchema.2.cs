/*
 * Carries one schema's descriptive strings: assembly, category, description, name, root name,
 * schema type and target namespace.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class BizTalkSchema
{
    public string Assembly { get; set; }
    public string CategoryName { get; set; }

    public string Description { get; set; }

    public string Name { get; set; }

    public string RootName { get; set; }

    public string SchemaType { get; set; }

    public string TargetNameSpace { get; set; }
}
