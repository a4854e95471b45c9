/*
 * Declares an empty EventHub model with no properties to bind.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub
{
    public class Api
    {
    }
}
