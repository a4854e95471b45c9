/*
 * Flat record pairing an endpoint id and URI with service and system ids and names.
 */
using System;

namespace Gallerel.Libraries.Model.Config {
   public class ServiceEndPointMatch {
		public int ServiceId {
			get;
			set;
		}
		public string ServiceName {
			get;
			set;
		}
      public int SystemId {
			get;
			set;
		}
		public string SystemName {
			get;
			set;
		}
		public int EndPointId {
			get;
			set;
		}
		public string Uri {
			get;
			set;
		}
	}
}
