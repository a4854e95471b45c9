/*
 * Any use fails to compile and points callers to Alarm_Id_Comparer.
 */
using System;
using Gallerel.Libraries.Model.Config.Comparers;

namespace Gallerel.Libraries.Model.Config;

[Obsolete("Use Alarm_Id_Comparer instead", error: true)]
public class AlarmComparer : Alarm_Id_Comparer
{
}
