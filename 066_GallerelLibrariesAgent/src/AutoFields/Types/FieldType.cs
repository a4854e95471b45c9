/*
 * Form field kinds; the capitalised names alias base values.
 */
namespace Gallerel.Libraries.Agent.AutoFields.Types
{
    public enum FieldType
    {
        text,
        number,
        checkbox,
        repeat,
        textarea,
        codemirror,
        select,
        password,
        guid,
        Text = text,
        Integer = number,
        TextArea = textarea,
        Checkbox = checkbox,
        Input = text,
        Number = number,
        /// <summary>
        /// hidden shares password's value, so the two cannot be told apart.
        /// </summary>
        hidden = password,
        Password = password
    }
}
