namespace Gallerel.Libraries.Agent.AutoFields.Types
{
    /// <summary>
    /// Implicit values follow member order, text 0 through guid 8, so add new types at the end.
    /// </summary>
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
        hidden = password,
        Password = password,
        InputText = text,
        input_text = text,
        InputNumber = number,
        input_number = number,
        MultilineText = textarea,
        InputPassword = password,
        LongText = textarea
    }
}
