namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class Pipeline : PropertyObject
    {
        /// <summary>
        /// Details about pipeline, including all the properties that is found in the Pipeline.
        /// </summary>
        public Details Details;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Pipeline() : base()
        {
            // Details is created here so callers can read its properties without a null check.
            Details = new Details();
        }
    }
}
