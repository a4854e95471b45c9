namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Constant values used i Resource Categories
    /// </summary>
    public static class MuleCategories
    {
        /// <summary>
        /// Mule Server
        /// </summary>
        public static int Server { get { return 1; } }

        /// <summary>
        /// Mule Application
        /// </summary>
        public static int Application { get { return 2; } }

        /// <summary>
        /// Mule Connector
        /// </summary>
        public static int Connector { get { return 3; } }

        /// <summary>
        /// Mule Endpoint
        /// </summary>
        public static int EndPoint { get { return 4; } }

        /// <summary>
        /// Mule Flow
        /// </summary>
        public static int Flow { get { return 5; } }

        /// <summary>
        /// Mule Application for Mule 4.
        /// </summary>
        public static int Mule_Application { get { return 6; } }

        /// <summary>
        /// Mule Server for Mule 4.
        /// </summary>
        public static int Mule_Server { get { return 7; } }

        /// <summary>
        /// Mule Flow for Mule 4.
        /// </summary>
        public static int Mule_Flow { get { return 8; } }


        /// <summary>
        /// CloudHub for Mule 4.
        /// </summary>
        public static int Mule_CloudHub { get { return 9; } }
    }
}
