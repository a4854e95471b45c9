/*
 * Request body pairing a MonitorView in data with an optional correlationId.
 */
using System;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    /// <summary>
    /// Wrapper environment we can inject correlationId.
    /// </summary>
    public class AddMonitorViewDto
    {
        public MonitorView data { get; set; }

        public Guid? correlationId { get; set; }
    }
}
