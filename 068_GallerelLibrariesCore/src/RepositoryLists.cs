/*
 * Flag set of repository lists; All is 7, the three single bits combined.
 */
namespace Gallerel.Libraries.Core;

using System;

[Flags]
public enum RepositoryLists
{
  None = 0,
  Integrations = 1,
  Domains = 2,
  BPMs = 4,
  All = Integrations | Domains | BPMs
}
