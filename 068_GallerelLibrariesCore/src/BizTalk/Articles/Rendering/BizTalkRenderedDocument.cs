/*
 * Holds a rendered document as an ordered list of keyed sections plus metadata, and derives its
 * change hash from those sections. ComputeModelHash joins key and body of each section in list
 * order, skipping the generation-info section, and passes the text to
 * GeneratedPartMarker.ComputeHash. Reordering sections therefore changes the hash.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// One rendered section of a generated document.
/// </summary>
public sealed class BizTalkRenderedSection
{
  public BizTalkRenderedSection(string key, string body)
  {
    // The key is required because Section lookup and hashing both use it. A null body becomes
    // empty so that both can append it without checks.
    this.Key = key ?? throw new ArgumentNullException(nameof(key));
    this.Body = body ?? string.Empty;
  }

  public string Key { get; }
  public string Body { get; }
}

/// <summary>
/// A generated BizTalk markdown document made of stable, independently hashed sections.
/// </summary>
/// <remarks>
/// The renderer is pure: the same model and options always produce the same document, which makes the whole pipeline golden testable.
/// </remarks>
public sealed class BizTalkRenderedDocument
{
  public const string GeneratorVersion = "1.0";

  public string Kind { get; set; }
  public string GenerationKey { get; set; }
  public string Title { get; set; }
  public string ModelHash { get; set; }
  public int FindingCount { get; set; }
  public List<BizTalkRenderedSection> Sections { get; } = new List<BizTalkRenderedSection>();
  public BizTalkSensitiveScope SensitiveScope { get; set; } = new BizTalkSensitiveScope();

  /// <summary>
  /// This is a linear ordinal search. When keys repeat, it returns the first match's body; it
  /// returns null when no section has the key.
  /// </summary>
  public string Section(string key)
  {
    foreach (var section in Sections)
    {
      if (string.Equals(section.Key, key, StringComparison.Ordinal))
      {
        return section.Body;
      }
    }

    return null;
  }

  /// <summary>
  /// Hashes the sections of a model. The generation-info section is excluded so regenerating identical content keeps the same hash.
  /// </summary>
  public static string ComputeModelHash(IEnumerable<BizTalkRenderedSection> sections)
  {
    var builder = new StringBuilder();
    foreach (var section in sections)
    {
      if (string.Equals(section.Key, "biztalk-generation-info", StringComparison.Ordinal))
      {
        continue;
      }

      // Newlines keep boundaries distinct. For example, key "a" with body "bc" and key "ab" with
      // body "c" would both read "abc" without them.
      builder.Append(section.Key).Append('\n').Append(section.Body).Append('\n');
    }

    return GeneratedPartMarker.ComputeHash(builder.ToString());
  }
}
