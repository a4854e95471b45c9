/*
 * Adds no members, and its implicit constructor calls SelectDirectorPart's parameterless
 * constructor.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class IntegrationPart : SelectDirectorPart
    {
    }
}
