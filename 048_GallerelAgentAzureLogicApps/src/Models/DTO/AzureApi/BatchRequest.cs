/*
 * Holds the list of requests that are sent together as one Azure API batch.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;

public class BatchRequest
{
  public List<Request> requests { get; set; }
}
