using System.Text.Json.Nodes;

namespace Gallerel.Agent.PickupService.Abstractions;

/// <summary>
/// Service for computing SHA-256 hashes of settings objects.
/// Used for resource drift detection in batch validation.
/// </summary>
public interface ISettingsHashService
{
	/// <summary>
	/// Computes SHA-256 hash of the specified value.
	/// </summary>
	/// <typeparam name="T">Type of value to hash (typically JsonObject or POCO to be serialized).</typeparam>
	/// <param name="value">Value to hash (serialized to JSON for POCOs).</param>
	/// <returns>SHA-256 hash as lowercase hexadecimal string (64 characters).</returns>
	string ComputeHash<T>(T value);
}
