/*
 * Defines the context property keys as public static strings sharing the "ExtendedProperties/1.0#"
 * prefix, and exposes them as two sets for membership checks. Each set is filled on first read by
 * reflecting over the type's public static fields and reading their values, so a new key field
 * joins both sets with no further code.
 */
using System.Reflection;

namespace Gallerel.Libraries.Agent.Dtos.Logging;

public struct DefaultContextPropertiesDto
{
	public static HashSet<string> KeysCaseSensitive
	{
		get
		{
			// Once the set is assigned, reads skip the lock. The null check is repeated inside the
			// lock so that threads racing here build the set only once.
			if (keysCaseSensitive == null)
			{
				lock (keysLock)
				{
					if (keysCaseSensitive == null)
					{
						var keys = new HashSet<string>(StringComparer.Ordinal);
						// Reads every public static field and casts its value to string. The
						// private cache fields are not public, so they are skipped, but a public
						// static field of another type would make the cast throw.
						foreach (string key in typeof(DefaultContextPropertiesDto).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => field.GetValue(null)).Cast<string>())
						{
							keys.Add(key);
						}
						// Assigned only after it is fully filled, so a reader on the lock-free
						// path never sees a half-built set.
						keysCaseSensitive = keys;
					}
				}
			}

			return keysCaseSensitive;
		}
	}

	public static HashSet<string> KeysCaseInsensitive
	{
		get
		{
			if (keysCaseInsensitive == null)
			{
				lock (keysLock)
				{
					if (keysCaseInsensitive == null)
					{
						// Holds the same keys compared with OrdinalIgnoreCase, so
						// "extendedproperties/1.0#logtext" is found here, while KeysCaseSensitive
						// accepts only the exact casing.
						var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
						foreach (string key in typeof(DefaultContextPropertiesDto).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => field.GetValue(null)).Cast<string>())
						{
							keys.Add(key);
						}
						keysCaseInsensitive = keys;
					}
				}
			}

			return keysCaseInsensitive;
		}
	}

	/// <summary>
	/// These fields are mutable and are read once, when a set is first built; a value reassigned
	/// afterwards does not reach that set.
	/// </summary>
	public static string InterchangeID = "ExtendedProperties/1.0#InterchangeID";
	public static string MessageTypeName = "ExtendedProperties/1.0#MessageTypeName";
	public static string EndPointName = "ExtendedProperties/1.0#EndPointName";
	public static string MessageTypeExtractFromBody = "ExtendedProperties/1.0#MessageTypeExtractFromBody";
	public static string RepositoryBinding = "ExtendedProperties/1.0#RepositoryBinding";
	public static string IntegrationName = "ExtendedProperties/1.0#IntegrationName";
	public static string ServiceName = "ExtendedProperties/1.0#ServiceName";
	public static string ServiceSystemName = "ExtendedProperties/1.0#ServiceSystemName";
	public static string ServiceDirection = "ExtendedProperties/1.0#ServiceDirection";
	public static string ExternalServiceRelationName = "ExtendedProperties/1.0#ExternalServiceRelationName";
	public static string ExternalServiceRelationSystemName = "ExtendedProperties/1.0#ExternalServiceRelationSystemName";
	public static string InternalServiceRelationName = "ExtendedProperties/1.0#InternalServiceRelationName";
	public static string InternalServiceRelationDirection = "ExtendedProperties/1.0#InternalServiceRelationDirection";
	public static string ContractName = "ExtendedProperties/1.0#ContractName";
	public static string ContractSystemName = "ExtendedProperties/1.0#ContractSystemName";
	public static string LogText = "ExtendedProperties/1.0#LogText";
	public static string LogStatus = "ExtendedProperties/1.0#LogStatus";
	public static string SourceName = "ExtendedProperties/1.0#SourceName";
	public static string DestinationName = "ExtendedProperties/1.0#DestinationName";
	public static string ApplicationInterchangeId = "ExtendedProperties/1.0#ApplicationInterchangeId";
	public static string ProcessingServerName = "ExtendedProperties/1.0#ProcessingServerName";

	/// <summary>
	/// The original filename of the message.
	/// </summary>
	public static string Filename = "ExtendedProperties/1.0#Filename";

	/// <summary>
	/// The full source path of the message.
	/// </summary>
	public static string FullFilePath = "ExtendedProperties/1.0#FullFilePath";

	private static HashSet<string>? keysCaseSensitive = null;
	private static HashSet<string>? keysCaseInsensitive = null;
	private static readonly object keysLock = new object();
}
