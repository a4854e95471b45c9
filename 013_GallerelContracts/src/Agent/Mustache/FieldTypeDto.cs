/*
 * Data types FieldDto parses from its Type string; unparsed text yields Object.
 */
namespace Gallerel.Contracts.Agent.Mustache
{
    public enum FieldTypeDto
    {
        Object = 0,

        Bool = 1,

        Int = 2,

        String = 3
    }
}
