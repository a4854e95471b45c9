/*
 * Hides secrets read off a BizTalk environment before they reach a document. A configuration
 * property whose name says secret (password, pwd, secret, token, key, credential, connection
 * string, or an extra name the run adds) has its value masked. Free text and addresses are
 * scanned for name=value and name: value fragments with such names, and an address for the
 * password of its user info. The summary records what was hidden, artifact by artifact.
 */
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

public sealed class SensitiveValueScanner
{
    public const string Mask = "********";

    private static readonly string[] SecretNames = ["password", "passwd", "pwd", "secret", "token", "apikey", "api_key", "accountkey", "sharedaccesskey", "credential", "connectionstring"];

    private readonly string[] _names;
    private readonly Regex _fragment;
    private static readonly Regex UserInfoPassword = new(@"(?<=://[^/:@\s]*:)[^/@\s]+(?=@)", RegexOptions.CultureInvariant);

    public static SensitiveValueScanner Default { get; } = new();

    public SensitiveValueScanner(IEnumerable<string>? extraRedactionNames = null)
    {
        _names = SecretNames.Concat((extraRedactionNames ?? []).Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name.Trim().ToLowerInvariant())).Distinct().ToArray();
        var names = string.Join("|", _names.Select(Regex.Escape));
        _fragment = new Regex($@"(?<name>\b\w*(?:{names})\w*\s*[=:]\s*)(?<value>""[^""]*""|'[^']*'|[^;&\s""'<]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    public bool IsSensitiveName(string? name)
        => !string.IsNullOrEmpty(name) && _names.Any(secret => name.Replace(" ", string.Empty).Contains(secret, StringComparison.OrdinalIgnoreCase));

    /// <summary>A configuration property, its value masked when its name is a secret's or it holds secret fragments.</summary>
    public BizTalkConfigurationPropertyModel Property(string? name, string? value)
    {
        if (IsSensitiveName(name) && !string.IsNullOrEmpty(value))
        {
            return new BizTalkConfigurationPropertyModel { Name = name, Value = Mask, IsMasked = true };
        }

        var masked = MaskAddress(MaskFreeText(value, out var replaced), out var hadPassword);
        return new BizTalkConfigurationPropertyModel { Name = name, Value = value is null ? null : masked, IsMasked = replaced > 0 || hadPassword };
    }

    public string MaskFreeText(string? text, out int replaced)
    {
        var count = 0;
        var masked = string.IsNullOrEmpty(text)
            ? text ?? string.Empty
            : _fragment.Replace(text, match =>
            {
                count++;
                return match.Groups["name"].Value + Mask;
            });
        replaced = count;
        return masked;
    }

    /// <summary>Masks the password of an address's user info and any secret query or connection fragments.</summary>
    public string? MaskAddress(string? address, out bool hadPassword)
    {
        if (string.IsNullOrEmpty(address))
        {
            hadPassword = false;
            return address;
        }

        var masked = UserInfoPassword.Replace(address, Mask);
        masked = MaskFreeText(masked, out _);
        hadPassword = masked != address;
        return masked;
    }
}

public sealed class SensitiveDataFinding
{
    public string ArtifactKind { get; set; } = string.Empty;
    public string? ArtifactName { get; set; }
    public string Location { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;

    /// <summary>The value sits in text an author wrote (a description), so it is to be fixed at the source.</summary>
    public bool FixAtSource { get; set; }
}

public sealed class SensitiveDataSummary
{
    public List<SensitiveDataFinding> Findings { get; set; } = [];

    public int MaskedValueCount => Findings.Count;

    public void Add(string artifactKind, string? artifactName, string location, string detail, bool fixAtSource)
        => Findings.Add(new SensitiveDataFinding { ArtifactKind = artifactKind, ArtifactName = artifactName, Location = location, Detail = detail, FixAtSource = fixAtSource });
}
