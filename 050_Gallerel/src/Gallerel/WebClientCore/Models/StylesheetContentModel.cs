/*
 * Content to show, with a flag for HTML rendering and an optional script policy.
 */
using System.Security.Cryptography;

namespace Gallerel.WebClientCore.Models;

public class StylesheetContentModel(bool renderAsHtml, string content, bool scriptsEnabled = false)
{
    public string Content { get; set; } = content;
    public bool RenderAsHTML { get; set; } = renderAsHtml;
    public bool ScriptsEnabled { get; set; } = scriptsEnabled;
    /// <summary>
    /// Sixteen random bytes give a 24-character Base64 nonce, new for each instance.
    /// </summary>
    public string ScriptNonce { get; } = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
    /// <summary>
    /// Null when scripts are enabled; otherwise a script-src directive that allows only scripts
    /// carrying this nonce.
    /// </summary>
    public string ScriptPolicy => ScriptsEnabled ? null : "script-src 'nonce-" + ScriptNonce + "'";
}
