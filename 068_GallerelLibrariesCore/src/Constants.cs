/*
 * Connection string names. The old name is obsolete with error set, so any use of it fails to
 * compile.
 */
namespace Gallerel.Libraries.Core;

using System;

public static class Constants
{
  [Obsolete("Use GallerelConfigDatabaseConnectionStringName", true)]
  public const string IMConfigConnectionStringName = "IMConfig";

  public const string GallerelConfigDatabaseConnectionStringName = "GallerelConfig";
}
