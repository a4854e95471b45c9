/*
 * Asks for a hard delete by transport contract ids, or for all surviving contracts through the
 * flag.
 */
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

public class LogAgentHardDeleteRequestDto
{
	public List<int> TransportContractIds { get; set; } = [];
	public bool AllSurvivingTransportContracts { get; set; }
}
