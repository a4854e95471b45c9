/*
 * Turns legacy Settings.json text into a LegacySettingsModel through one shared options instance
 * that matches names case-insensitively and skips unknown members.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Settings.LegacySettings;

/// <summary>
/// JSON reader for the legacy monolithic Settings.json, using reflection-based
/// JsonSerializerOptions.
/// </summary>
public static class LegacySettingsJson
{
	public static readonly JsonSerializerOptions DeserializeOptions = new()
	{
		PropertyNameCaseInsensitive = true,
		UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip
	};

	/// <summary>
	/// A bare JSON null deserializes to null and is turned into an InvalidOperationException, so
	/// callers never get null back.
	/// </summary>
	public static LegacySettingsModel Deserialize(string json) =>
		JsonSerializer.Deserialize<LegacySettingsModel>(json, DeserializeOptions)
		?? throw new InvalidOperationException(
			"Deserialization of the legacy Settings.json returned null.");
}
