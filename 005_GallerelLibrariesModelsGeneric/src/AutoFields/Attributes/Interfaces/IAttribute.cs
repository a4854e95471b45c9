/*
	see json-schema.org for more information
*/

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

/// <summary>
/// Empty marker base type shared by all form attribute models.
/// </summary>
public class IAttribute
{
}
