/*
 * Mustache field kinds, several of them aliases.
 */
namespace Gallerel.Libraries.Agent.Dtos.Mustache;

public enum FieldTypeDto
{
    Object,
    Bool,
    Int,
    String,
    Input = String,
    Number = Int,
    /// <summary>
    /// Number is 2, so this gets 3, String's value.
    /// </summary>
    HiddenInputText,
    AutoComplete = String,
    Hidden = HiddenInputText
}
