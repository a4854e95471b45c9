/*
 * Plain data record for a log agent category, with nullable warnings turned off; CreatedBy and
 * ChangedBy are ints here.
 */
namespace Gallerel.Libraries.Model.Config;
#nullable disable

[Serializable]
public class LogAgentCategory
{
    public int LogAgentCategoryId { get; set; }

    public int LogAgentId { get; set; }

    public int LogAgentCategoryValueId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string WebSite { get; set; }

    public int CreatedBy { get; set; }

    public DateTime Created { get; set; }

    public int ChangedBy { get; set; }

    public DateTime Changed { get; set; }
}
