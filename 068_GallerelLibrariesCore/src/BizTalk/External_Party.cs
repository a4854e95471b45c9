/*
 * Turns a transport type and an endpoint address into a BizTalkExternalParty naming the machine,
 * share, queue host, database server or mail domain behind it. Resolve normalizes the transport
 * and masks the address. It then hands the address to exactly one of the file, MSMQ, URI or mail
 * resolvers, or else keys it on the whole address. Those resolvers share the segment helpers, the
 * generic folder list and the host shortening, so suggested names and short labels are built the
 * same way for every kind. FileTrafficCanLoopBack reuses the file path splitting to compare a send
 * folder with a receive folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core.BizTalk;

/// <summary>
/// The party on the other end of an entry point or dispatch destination, grouped by what it is.
/// </summary>
public sealed record BizTalkExternalParty(
	/// <summary>
	/// The machine identity derived from the transport and masked address, for example FILE|\\server01\logistics.
	/// </summary>
	string Key,
	/// <summary>
	/// The shortened address shown in the documentation.
	/// </summary>
	string Label,
	/// <summary>
	/// The transport the address belongs to, for example FILE or SQL.
	/// </summary>
	string Transport,
	/// <summary>
	/// The key of the group the party belongs to.
	/// </summary>
	string GroupKey,
	/// <summary>
	/// A human-readable name for the place the party lives, like a share or a host.
	/// </summary>
	string GroupLabel,
	/// <summary>
	/// The application name suggested from folder names in the path; null if nothing fits.
	/// </summary>
	string SuggestedSystemName,
	/// <summary>
	/// A name in parenthesis suitable for the entry point table.
	/// </summary>
	string ShortName);

/// <summary>
/// Decides which machine or mailbox an external party points at, from its transport and masked address.
/// </summary>
public static class BizTalkExternalPartyResolver
{
	/// <summary>
	/// Used only by the MSMQ resolver, where either slash may separate the host from the queue
	/// path.
	/// </summary>
	private static readonly char[] PathSeparators = ['\\', '/'];

	// Folder names that carry no information about the application itself.
	private static readonly HashSet<string> GenericFolderNames = new(StringComparer.OrdinalIgnoreCase)
	{
		"in", "out", "inbound", "outbound", "input", "output", "import", "export", "incoming",
		"outgoing", "archive", "backup", "error", "errors", "temp", "tmp", "test", "prod", "debug",
		"data", "files", "file", "filedrop", "filedrops", "fileshare", "drop", "drops", "send", "receive",
		"sent", "received", "pickup", "upload", "download", "uploads", "downloads", "xml", "edi", "cloud",
		"from_bk", "to_bk", "frombk", "tobk"
	};

	/// <summary>
	/// Resolves the party for an address as it is stored on send ports and orchestration ports.
	/// </summary>
	/// <param name="transportType">The transport type as BizTalk stores it, when known.</param>
	/// <param name="address">The address; credentials and connection string secrets are masked here as well.</param>
	public static BizTalkExternalParty Resolve(string transportType, string address)
	{
		// A blank or "Unknown" type is inferred from the address and the result is upper-cased, so
		// "file" and a blank type on \\srv\x both become FILE.
		var transport = NormalizeTransport(transportType, address);
		// Everything below works on the masked address, so keys and labels are built from it; a
		// null result from masking becomes empty and takes the next branch.
		var rawAddress = Gallerel.Libraries.Core.BizTalk.Articles.SensitiveValueScanner.Default.MaskAddress(address?.Trim(), out _) ?? string.Empty;

		if (rawAddress.Length == 0)
		{
			// Every blank address of one transport gets the same key, for example FILE|, so they
			// collapse into one unknown party per transport.
			var unknownLabel = transport == "UNKNOWN" ? "Unknown endpoint" : transport + " endpoint";
			return new BizTalkExternalParty(transport + "|", unknownLabel, transport, transport, unknownLabel, null, unknownLabel);
		}

		if (IsFileSystemAddress(rawAddress))
		{
			return ResolveFileParty(transport == "UNKNOWN" ? "FILE" : transport, rawAddress);
		}

		if (rawAddress.StartsWith("FORMATNAME:", StringComparison.OrdinalIgnoreCase) || transport == "MSMQ")
		{
			return ResolveMsmqParty(rawAddress);
		}

		if (rawAddress.Contains("://", StringComparison.Ordinal))
		{
			return ResolveUriParty(transport, rawAddress);
		}

		// Reached only by addresses without "://", so an @ in a URI's user part never lands here.
		if (transport == "SMTP" || rawAddress.Contains('@'))
		{
			return ResolveMailParty(transport == "UNKNOWN" ? "SMTP" : transport, rawAddress);
		}

		// Anything else is keyed on the whole lower-cased address, with the transport as both
		// group key and group label.
		return new BizTalkExternalParty(transport + "|" + rawAddress.ToLowerInvariant(), rawAddress, transport, transport, transport, null, WithoutSeparators(rawAddress));
	}

	/// <summary>
	/// Returns UNKNOWN only when neither the type nor the address yields a transport.
	/// </summary>
	private static string NormalizeTransport(string transportType, string address)
	{
		var value = transportType?.Trim();

		if (string.IsNullOrWhiteSpace(value) || value.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
		{
			value = InferTransport(address);
		}

		return string.IsNullOrWhiteSpace(value) ? "UNKNOWN" : value.ToUpperInvariant();
	}

	/// <summary>
	/// Uses the same precedence as Resolve: file path, FORMATNAME, URI scheme, then an @ for mail;
	/// null when nothing fits.
	/// </summary>
	private static string InferTransport(string address)
	{
		if (string.IsNullOrWhiteSpace(address))
		{
			return null;
		}

		var value = address.Trim();

		if (IsFileSystemAddress(value))
		{
			return "FILE";
		}

		if (value.StartsWith("FORMATNAME:", StringComparison.OrdinalIgnoreCase))
		{
			return "MSMQ";
		}

		var schemeEnd = value.IndexOf("://", StringComparison.Ordinal);

		if (schemeEnd > 0)
		{
			var scheme = value.Substring(0, schemeEnd);

			// sb and mssql map to the names the resolvers key on once upper-cased; any other
			// scheme is returned as written, so https becomes HTTPS.
			return scheme.Equals("sb", StringComparison.OrdinalIgnoreCase) ? "SB-Messaging"
				: scheme.Equals("mssql", StringComparison.OrdinalIgnoreCase) ? "WCF-SQL"
				: scheme;
		}

		return value.Contains('@') ? "SMTP" : null;
	}

	private static bool IsFileSystemAddress(string address)
	{
		if (address.StartsWith(@"\\", StringComparison.Ordinal) || address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		return address.Length >= 3 && char.IsLetter(address[0]) && address[1] == ':' && (address[2] == '\\' || address[2] == '/');
	}

	/// <summary>
	/// True when the file names a send and a receive location handle could overlap, so traffic
	/// sent on one side may be picked up again on the other.
	/// </summary>
	/// <param name="sendAddress">The folder path of a send port; may include a file name pattern.</param>
	/// <param name="receiveAddress">The folder path of a receive port; may include a file name pattern.</param>
	public static bool FileTrafficCanLoopBack(string sendAddress, string receiveAddress)
	{
		// Only the last segment of each side is compared, whether it is a file mask or a folder
		// name.
		var sendName = LastSegment(sendAddress);
		var receiveName = LastSegment(receiveAddress);

		if (sendName is null || receiveName is null)
		{
			// If either side has nothing beyond its root, for example \\server alone, overlap
			// cannot be ruled out.
			return true;
		}

		// A name that does not start plainly (for example a leading wildcard) can overlap;
		// plain names must agree on the first letter.
		if (!StartsPlain(sendName) || !StartsPlain(receiveName))
		{
			return true;
		}

		// Only the first character is compared, ignoring case: A*.xml against B*.xml gives false,
		// while Order.xml against Other.xml gives true.
		return char.ToUpperInvariant(sendName[0]) == char.ToUpperInvariant(receiveName[0]);
	}

	/// <summary>
	/// Plain means an ASCII letter or digit, a hyphen or an underscore; an empty name is not plain.
	/// </summary>
	private static bool StartsPlain(string nameOrMask) => nameOrMask.Length > 0
		&& (char.IsAsciiLetterOrDigit(nameOrMask[0]) || nameOrMask[0] is '-' or '_');

	private static string LastSegment(string address)
	{
		if (string.IsNullOrWhiteSpace(address))
		{
			return null;
		}

		var segments = FileSegments(address.Trim(), out _);

		// A single segment is only the root (a server or a drive), so it is not treated as a name.
		return segments.Count > 1 ? segments[segments.Count - 1] : null;
	}

	/// <summary>
	/// For UNC paths the leading \\ is dropped, so the server becomes the first segment.
	/// </summary>
	private static List<string> FileSegments(string address, out bool isUnc)
	{
		var value = address;

		if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
		{
			value = value.Substring(7).TrimStart('/');

			if (!value.StartsWith(@"\\", StringComparison.Ordinal) && (value.Length < 2 || value[1] != ':'))
			{
				value = @"\\" + value;
			}
		}

		// Forward slashes are converted first, so mixed separators split alike and the UNC test
		// sees them.
		value = value.Replace('/', '\\');
		isUnc = value.StartsWith(@"\\", StringComparison.Ordinal);

		return (isUnc ? value.Substring(2) : value).Split(['\\'], StringSplitOptions.RemoveEmptyEntries).ToList();
	}

	private static BizTalkExternalParty ResolveFileParty(string transport, string address)
	{
		var segments = FileSegments(address, out var isUnc);

		// A file name pattern belongs to the send port, not to where the party lives.
		if (segments.Count > 1 && LooksLikeFileSegment(segments[segments.Count - 1]))
		{
			segments.RemoveAt(segments.Count - 1);
		}

		// The share (the first two UNC segments) or the drive becomes the group, so
		// \\server01\logistics\In and \\server01\logistics\Out share one group.
		var firstSegment = segments.FirstOrDefault() ?? string.Empty;
		var groupLabel = isUnc ? @"\\" + string.Join(@"\", segments.Take(2)) : "Local file system (" + firstSegment.ToUpperInvariant() + ")";
		// The server or drive is skipped, so it never becomes the suggested or short name.
		var folders = segments.Skip(1);

		// For \\server01\logistics\Out\*.xml the mask is dropped, giving key
		// FILE|\\server01\logistics\out, suggested name logistics (Out is generic) and short name
		// logistics Out.
		return new BizTalkExternalParty(
			transport + "|" + (isUnc ? @"\\" : string.Empty) + string.Join(@"\", segments).ToLowerInvariant(),
			(isUnc ? @"\\" : string.Empty) + string.Join(@"\", segments),
			transport,
			transport + "|" + groupLabel.ToLowerInvariant(),
			groupLabel,
			SuggestFromFolders(folders),
			ShortNameFromSegments(folders, (isUnc ? @"\\" : string.Empty) + string.Join(@"\", segments)));
	}

	/// <summary>
	/// Matches *, ? or %, or an extension of one to five letters or digits after a dot that is not
	/// the first character: order.xml qualifies, .hidden and folder. do not.
	/// </summary>
	private static bool LooksLikeFileSegment(string segment)
	{
		if (segment.IndexOfAny(['*', '?', '%']) >= 0)
		{
			return true;
		}

		var dot = segment.LastIndexOf('.');

		return dot > 0 && dot < segment.Length - 1 && segment.Substring(dot + 1).Length <= 5
			&& segment.Substring(dot + 1).All(char.IsLetterOrDigit);
	}

	private static BizTalkExternalParty ResolveMsmqParty(string address)
	{
		var value = address;
		// For FORMATNAME:DIRECT=OS:host01\private$\orders, the text after = and then after the
		// next colon is kept, leaving host01\private$\orders.
		var pathIndex = value.IndexOf('=');

		if (value.StartsWith("FORMATNAME:", StringComparison.OrdinalIgnoreCase) && pathIndex > 0)
		{
			value = value.Substring(pathIndex + 1);

			var segmentEnd = value.IndexOf(':');

			if (segmentEnd > 0)
			{
				value = value.Substring(segmentEnd + 1);
			}
		}

		var host = value.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
		// The first segment is the host; an empty host or "." means the local machine.
		var isLocal = host.Length == 0 || host == ".";
		var groupLabel = isLocal ? "MSMQ (local)" : "MSMQ " + host;

		// Only the host is kept, so every queue on one host resolves to the same party and label.
		return new BizTalkExternalParty(
			"MSMQ|" + (isLocal ? "local" : host.ToLowerInvariant()),
			groupLabel,
			"MSMQ",
			"MSMQ|" + (isLocal ? "local" : host.ToLowerInvariant()),
			groupLabel,
			isLocal ? null : HostName(host),
			isLocal ? "MSMQ local" : host);
	}

	private static BizTalkExternalParty ResolveUriParty(string transport, string address)
	{
		// An address that does not parse or has no host is keyed on the whole address, as in
		// Resolve's last case.
		if (!Uri.TryCreate(address, UriKind.Absolute, out var uri) || string.IsNullOrWhiteSpace(uri.Host))
		{
			return new BizTalkExternalParty(transport + "|" + address.ToLowerInvariant(), address, transport, transport, transport, null, WithoutSeparators(address));
		}

		var scheme = uri.Scheme.ToUpperInvariant();
		var host = uri.Host;
		// The port appears in labels only when it is not the scheme default; keys leave it out.
		var hostAndPort = uri.IsDefaultPort || uri.Port <= 0 ? host : host + ":" + uri.Port;
		var pathSegments = uri.AbsolutePath.Split(['/'], StringSplitOptions.RemoveEmptyEntries).ToList();

		// For FTP-style schemes the reported transport is the URI scheme, not the one passed in.
		if (scheme == "SFTP" || scheme == "FTP" || scheme == "FTPS")
		{
			// A trailing segment that looks like a file name pattern is not a folder.
			if (pathSegments.Count > 0 && LooksLikeFileSegment(pathSegments[pathSegments.Count - 1]))
			{
				pathSegments.RemoveAt(pathSegments.Count - 1);
			}

			var path = string.Join("/", pathSegments);
			var label = path.Length == 0 ? uri.Scheme.ToLowerInvariant() + "://" + hostAndPort : uri.Scheme.ToLowerInvariant() + "://" + hostAndPort + "/" + path;

			return new BizTalkExternalParty(
				scheme + "|" + host.ToLowerInvariant() + "/" + path.ToLowerInvariant(),
				label,
				scheme,
				scheme + "|" + host.ToLowerInvariant(),
				host,
				SuggestFromFolders(pathSegments) ?? HostName(host),
				pathSegments.Count > 0 ? host + " " + ShortNameFromSegments(pathSegments, host) : host);
		}

		if (scheme == "SB")
		{
			// The Service Bus namespace is the machine.
			return new BizTalkExternalParty("SB-MESSAGING|" + host.ToLowerInvariant(), host, "SB-MESSAGING", "SB-MESSAGING|" + host.ToLowerInvariant(), host, HostName(host), host);
		}

		if (scheme == "MSSQL")
		{
			// A path of /INST1/Orders on host db01 splits into an empty first part, instance INST1
			// and database Orders, giving label db01\INST1/Orders; parts after the database are
			// ignored, and the group is the host alone.
			var parts = uri.AbsolutePath.Split('/');
			var serverPath = parts.Length > 1 && !string.IsNullOrEmpty(parts[1]) ? parts[1] : string.Empty;
			var databasePart = parts.Length > 2 ? parts[2] : string.Empty;
			var instance = serverPath.Length == 0 ? host : host + "\\" + serverPath;
			var label = databasePart.Length == 0 ? instance : instance + "/" + databasePart;

			return new BizTalkExternalParty(
				"WCF-SQL|" + label.ToLowerInvariant(),
				label,
				"WCF-SQL",
				"WCF-SQL|" + host.ToLowerInvariant(),
				host,
				databasePart.Length > 0 ? databasePart : HostName(host),
				WithoutSeparators(label));
		}

		// Other schemes are keyed on the host alone, so different paths on one host resolve to one
		// party; the passed transport is kept unless it is UNKNOWN.
		var genericKey = (transport == "UNKNOWN" ? scheme : transport) + "|" + host.ToLowerInvariant();
		var genericLabel = uri.Scheme.ToLowerInvariant() + "://" + hostAndPort;

		return new BizTalkExternalParty(genericKey, genericLabel, transport == "UNKNOWN" ? scheme : transport, genericKey, host, HostName(host), host);
	}

	private static BizTalkExternalParty ResolveMailParty(string transport, string address)
	{
		var at = address.LastIndexOf('@');
		var domain = at >= 0 && at < address.Length - 1 ? address.Substring(at + 1).Trim() : address;
		var key = transport + "|" + domain.ToLowerInvariant();

		return new BizTalkExternalParty(key, domain, transport, key, domain, HostName(domain), domain);
	}

	private static string SuggestFromFolders(IEnumerable<string> folders)
	{
		// From deep to shallow, so the most specific remaining folder wins over a share name.
		foreach (var candidate in folders.Reverse())
		{
			var candidateName = candidate.Trim();

			if (candidateName.Length == 0 || GenericFolderNames.Contains(candidateName))
			{
				continue;
			}

			// At most one direction prefix is removed, and only when text remains after it, so
			// From_Billing becomes Billing.
			foreach (var prefix in new[] { "From_", "To_", "From ", "To " })
			{
				if (candidateName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && candidateName.Length > prefix.Length)
				{
					candidateName = candidateName.Substring(prefix.Length);
					break;
				}
			}

			// The stripped name is checked again: To_Out leaves Out, which is generic, so the
			// search moves to a shallower folder.
			if (!GenericFolderNames.Contains(candidateName))
			{
				return candidateName;
			}
		}

		// Null when every folder is empty or generic; the FTP branch then falls back to the host
		// name, while file parties keep no suggestion.
		return null;
	}

	private static string ShortNameFromSegments(IEnumerable<string> segments, string fallback)
	{
		var meaningful = segments.Select(segment => segment.Trim()).Where(segment => segment.Length > 0).ToList();

		// The last two non-empty segments are joined with a space, so [logistics, Out] gives
		// logistics Out; with none, the fallback is used with its separators turned into spaces.
		return meaningful.Count == 0 ? WithoutSeparators(fallback) : WithoutSeparators(string.Join(" ", meaningful.Skip(Math.Max(0, meaningful.Count - 2))));
	}

	private static string WithoutSeparators(string value) => value.Replace('\\', ' ').Replace('/', ' ').Trim();

	/// <summary>
	/// Hosts read better without domain suffixes; an IP address is kept as it is.
	/// </summary>
	private static string HostName(string host)
	{
		var value = host.Trim();

		if (value.Length == 0 || value.All(c => char.IsDigit(c) || c == '.' || c == ':'))
		{
			return value;
		}

		var firstDot = value.IndexOf('.');

		// Otherwise everything from the first dot is dropped, so db01.corp.local gives db01; a
		// value with a leading dot stays whole.
		return firstDot > 0 ? value.Substring(0, firstDot) : value;
	}
}
