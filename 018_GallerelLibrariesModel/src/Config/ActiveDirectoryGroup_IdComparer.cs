/*
 * Any use fails to compile and points callers to ActiveDirectoryGroup_Id_Comparer.
 */
using System;
using Gallerel.Libraries.Model.Config.Comparers;

namespace Gallerel.Libraries.Model.Config;

[Obsolete("Use ActiveDirectoryGroup_Id_Comparer instead", error: true)]
public class ActiveDirectoryGroup_IdComparer : ActiveDirectoryGroup_Id_Comparer
{
}
