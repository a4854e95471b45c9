namespace Gallerel.Agent.Database.ViewModels;
/// <summary>
/// Represents a base class for checked values.
/// </summary>
public class CheckedBase
{
	/// <summary>
	/// Get a radio button checked value.
	/// </summary>
	/// <param name="enabled">Whether the value is enabled.</param>
	/// <returns>"checked" when enabled, otherwise an empty string.</returns>
	public string Checked(bool enabled)
	{
		// Returns the literal "checked" for true, so the value is also suited to checkboxes.
		if (!enabled)
			return "";

		return "checked";
	}
}
