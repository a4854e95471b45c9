/*
 * Fixes the display order of repository types in a static sorted list keyed by position 0 to 9,
 * from Service first to C4Diagram last. The field is public and mutable, and every caller shares
 * it.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public static class RepositoryOrder
{
   public static SortedList<int, RepositoryTypes> List = new SortedList<int, RepositoryTypes>()
   {
       { 0, RepositoryTypes.Service },
       { 1, RepositoryTypes.EndPoint },
       { 2, RepositoryTypes.Contract },
       { 3, RepositoryTypes.MessageType },
       { 4, RepositoryTypes.Integration },
       { 5, RepositoryTypes.System },
       { 6, RepositoryTypes.BPM },
       { 7, RepositoryTypes.SLA },
       { 8, RepositoryTypes.BAM },
       { 9, RepositoryTypes.C4Diagram }
   };
}
