/*
 * Holds a list of search results together with a total count of tracked events.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class SearchResults {
		public List<SearchResult> SearchResult { get; set; }
      public long TotalNumberOfTrackedEvents { get; set; }
   } // class
} // namespace
