/*
 * Carries the two ids a C4-to-BPM generation run starts from: the C4 diagram set and the target
 * process map.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Request object for the C4 → BPM dynamic generation pipeline.
    /// </summary>
    [Serializable]
    public class C4BpmDynamicGenerationRequest
    {
        public int DiagramSetId { get; set; }
        public int BpmId { get; set; }
    }
}
