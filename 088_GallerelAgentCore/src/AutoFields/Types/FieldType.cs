/*
 * Field kinds whose names are written as the type of field schemas.
 */
namespace Gallerel.Agent.Core.AutoFields.Types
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
        password
    }
}
