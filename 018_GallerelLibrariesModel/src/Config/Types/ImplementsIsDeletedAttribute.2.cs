/*
 * Marker attribute with no members; only its presence carries meaning.
 */
using System;
using Gallerel.Libraries.Model.Common;

namespace Gallerel.Libraries.Model.Config.Types;

public class ImplementsIsDeletedAttribute : Attribute
{
}
