/*
 * Fixed ordering of repository types, keyed by position, for code that needs the types in a set
 * sequence.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public static class RepositoryOrder
{
    /// <summary>
    /// SortedList enumerates by ascending key, so Integration comes first and LogView last. Adding
    /// a key that already exists throws.
    /// </summary>
    public static SortedList<int, RepositoryTypes> List = new SortedList<int, RepositoryTypes>()
    {
    { 0, RepositoryTypes.Integration },
    { 1, RepositoryTypes.Service },
    { 2, RepositoryTypes.Contract },
    { 3, RepositoryTypes.Provider },
    { 4, RepositoryTypes.MessageType },
    { 5, RepositoryTypes.EndPoint },
    { 6, RepositoryTypes.Resource },
    { 7, RepositoryTypes.Template },
    { 8, RepositoryTypes.MonitorView },
    { 9, RepositoryTypes.LogView },
     }; 
}
