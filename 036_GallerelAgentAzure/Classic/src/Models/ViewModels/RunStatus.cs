namespace Gallerel.Agent.Azure.Models.ViewModels
{
    /// <summary>
    /// A run's status as a history row shows it: its text and its Font Awesome icon classes.
    /// </summary>
    public class RunStatus
    {
        public RunStatus(string status, string icon)
        {
            Status = status;
            Icon = icon;
        }

        public string Status { get; set; }

        public string Icon { get; set; }
    }
}
