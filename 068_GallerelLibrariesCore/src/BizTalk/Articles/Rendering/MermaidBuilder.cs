/*
 * Collects nodes and edges in memory and renders them as a fenced Mermaid flowchart string. Node
 * removes duplicates by caller key and hands out sequential ids, which callers pass to Edge; Edge
 * drops repeated edges. Build groups nodes into a tree of subgraphs by splitting each subgraph key
 * on NestedSubgraphSeparator. It writes each level's nodes, then its child subgraphs, and appends
 * all edges last. Build does not change state, so it can run repeatedly.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Builds deterministic Mermaid flowcharts: nodes and edges keep the order in which they were added, and the builder
/// owns quoting, shapes and subgraphs.
/// </summary>
public sealed class MermaidBuilder
{
  /// <summary>
  /// Separator between nesting levels of a subgraph key.
  /// </summary>
  public const string NestedSubgraphSeparator = "\u001F";

  private readonly string direction;
  private readonly List<NodeEntry> nodes = new List<NodeEntry>();
  private readonly List<EdgeEntry> edges = new List<EdgeEntry>();
  /// <summary>
  /// Repeated Node calls for one key return the first id. Ordinal comparison keeps "A" and "a" as
  /// separate nodes.
  /// </summary>
  private readonly Dictionary<string, NodeEntry> nodesByKey = new Dictionary<string, NodeEntry>(StringComparer.Ordinal);

  public MermaidBuilder(string direction = "LR")
  {
    // The direction text is inserted as-is after "flowchart". Blank input falls back to LR.
    this.direction = string.IsNullOrWhiteSpace(direction) ? "LR" : direction.Trim();
  }

  public int NodeCount => nodes.Count;

  /// <summary>
  /// Combines nesting levels into one subgraph key.
  /// </summary>
  public static string Nested(string parent, string name) =>
    string.IsNullOrEmpty(parent) ? name : parent + NestedSubgraphSeparator + name;

  /// <summary>
  /// Adds a node once per key and returns its mermaid id.
  /// </summary>
  public string Node(string key, string label, MermaidShape shape, string subgraph = null)
  {
    // A repeated key keeps the first label, shape and subgraph; later arguments are ignored.
    if (nodesByKey.TryGetValue(key, out var existing))
    {
      return existing.Id;
    }

    // Ids come from the count before the add, so the third new node gets "n3". Nothing removes
    // nodes, so ids never repeat.
    var id = "n" + (nodes.Count + 1).ToString(CultureInfo.InvariantCulture);
    var entry = new NodeEntry { Id = id, Label = label ?? string.Empty, Shape = shape, Subgraph = subgraph };
    nodes.Add(entry);
    nodesByKey[key] = entry;
    return id;
  }

  public void Edge(string fromId, string toId, string label = null, bool dashed = false)
  {
    // This is a linear scan comparing endpoints and label but not Dashed, so a dashed copy of an
    // existing edge is dropped.
    foreach (var edge in edges)
    {
      if (edge.From == fromId && edge.To == toId && string.Equals(edge.Label, label, StringComparison.Ordinal))
      {
        return;
      }
    }

    edges.Add(new EdgeEntry { From = fromId, To = toId, Label = label, Dashed = dashed });
  }

  public string Build()
  {
    var builder = new StringBuilder();
    builder.Append("```mermaid\nflowchart ").Append(direction).Append('\n');

    // Nodes without a subgraph stay at the root and render before every subgraph block.
    var root = new SubgraphEntry();
    foreach (var node in nodes)
    {
      var target = root;
      if (!string.IsNullOrEmpty(node.Subgraph))
      {
        foreach (var name in node.Subgraph.Split(new[] { NestedSubgraphSeparator }, StringSplitOptions.None))
        {
          if (!target.Children.TryGetValue(name, out var child))
          {
            child = new SubgraphEntry();
            target.Children[name] = child;
          }

          target = child;
        }
      }

      target.Nodes.Add(node);
    }

    var counter = 0;
    // The counter is passed by ref through the recursion, so the ids sg1, sg2 and so on are unique
    // across all nesting levels.
    AppendSubgraph(builder, root, 1, ref counter);

    foreach (var edge in edges)
    {
      builder.Append("    ").Append(edge.From).Append(' ').Append(edge.Dashed ? "-.->" : "-->");
      if (!string.IsNullOrEmpty(edge.Label))
      {
        // Edge labels sit between pipes, so after quoting any pipe becomes #124; and cannot end
        // the label.
        builder.Append('|').Append(Quote(edge.Label).Replace("|", "#124;")).Append('|');
      }

      builder.Append(' ').Append(edge.To).Append('\n');
    }

    builder.Append("```");
    return builder.ToString();
  }

  /// <summary>
  /// Quotes a label as a mermaid string; line breaks become spaces and #35;/#quot; escape the two characters that
  /// would otherwise break the string.
  /// </summary>
  public static string Quote(string label)
  {
    var text = (label ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
    text = text.Replace("#", "#35;").Replace("\"", "#quot;");
    return "\"" + text + "\"";
  }

  private static void AppendSubgraph(StringBuilder builder, SubgraphEntry subgraph, int depth, ref int subgraphIndex)
  {
    var indent = new string(' ', 4 * depth);

    foreach (var node in subgraph.Nodes)
    {
      builder.Append(indent).Append(NodeText(node)).Append('\n');
    }

    // Children live in a SortedDictionary, so sibling subgraphs render in ordinal name order, not
    // in insertion order.
    foreach (var child in subgraph.Children)
    {
      subgraphIndex++;
      builder.Append(indent).Append("subgraph sg").Append(subgraphIndex.ToString(CultureInfo.InvariantCulture))
        .Append(" [").Append(Quote(child.Key)).Append("]\n");
      AppendSubgraph(builder, child.Value, depth + 1, ref subgraphIndex);
      builder.Append(indent).Append("end\n");
    }
  }

  /// <summary>
  /// Any shape value not listed renders with plain square brackets.
  /// </summary>
  private static string NodeText(NodeEntry node)
  {
    var label = Quote(node.Label);
    switch (node.Shape)
    {
      case MermaidShape.Parallelogram: return node.Id + "[/" + label + "/]";
      case MermaidShape.Hexagon: return node.Id + "{{" + label + "}}";
      case MermaidShape.Stadium: return node.Id + "([" + label + "])";
      case MermaidShape.Cylinder: return node.Id + "[(" + label + ")]";
      case MermaidShape.Circle: return node.Id + "((" + label + "))";
      case MermaidShape.Diamond: return node.Id + "{" + label + "}";
      case MermaidShape.Subroutine: return node.Id + "[[" + label + "]]";
      default: return node.Id + "[" + label + "]";
    }
  }

  private sealed class NodeEntry
  {
    public string Id;
    public string Label;
    public MermaidShape Shape;
    public string Subgraph;
  }

  private sealed class SubgraphEntry
  {
    public readonly List<NodeEntry> Nodes = new List<NodeEntry>();
    public readonly SortedDictionary<string, SubgraphEntry> Children = new SortedDictionary<string, SubgraphEntry>(StringComparer.Ordinal);
  }

  private sealed class EdgeEntry
  {
    public string From;
    public string To;
    public string Label;
    public bool Dashed;
  }
}
