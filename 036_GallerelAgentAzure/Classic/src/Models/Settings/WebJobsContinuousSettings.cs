/*
 * Settings model carrying one boolean switch with public getter and setter.
 */
namespace Gallerel.Agent.Azure.Models.Settings
{   public class WebJobsContinuouSettings
    {
        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        public bool Enabled { get; set; }

    }
}
