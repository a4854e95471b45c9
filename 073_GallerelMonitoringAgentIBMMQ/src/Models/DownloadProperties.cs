/*
 * Carries two settable string values, identifier and encoding, for callers to fill in.
 */
using System.Text;

namespace Gallerel.MonitoringAgent.IBMMQ.Models
{
	/// <summary>
	/// Nothing here assigns either property, so both stay null until a caller sets them.
	/// </summary>
	public class DownloadProperties{
        /// <summary>
        /// Identifier
        /// </summary>
        public string identifier { get; set; }
        /// <summary>
        /// Encoding
        /// </summary>
        public string encoding { get; set; }
	}
}
