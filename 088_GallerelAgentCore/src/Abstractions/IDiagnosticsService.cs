/*
 * Declares an asynchronous call that yields a Transfer for a given executing type.
 */
using System;
using System.Threading.Tasks;

namespace Gallerel.Agent.Core.Abstractions
{
    public interface IDiagnosticsService
    {
        public Task<Transfer> GetDiagnosticFile(Type executingDllType);
    }
}
