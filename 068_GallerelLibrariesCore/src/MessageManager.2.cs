/*
 * Reads logged messages for one message GUID from a chosen log database. Bodies come either from a
 * part stream, when the data layer reports the message as fragmented, or from one stored blob
 * passed through DTASpyDecompressor. Contexts are decompressed the same way and then masked
 * against a JSON list of protected keys held in a system parameter. Unprocessed-event counts go to
 * an EventManager, and a separate helper recalculates search paging after new events arrive. Both
 * data helpers are built in the constructor with the same connection string and user.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Packager;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;

namespace Gallerel.Libraries.Core
{
    public class MessageManager : BaseManager
	{
		private readonly EventManager eventManager;
		private readonly MessageData messageDataContext;
		public MessageManager(string connectionString, string _currentUser) : base(connectionString, _currentUser)
		{
			eventManager = new EventManager(connectionString, _currentUser);
			messageDataContext = new MessageData(connectionString, _currentUser);
		}

		public int GetNumberOfUnprocessed(int messageTypeId, LogDatabase logDatabase)
		{
			return eventManager.GetNumberOfUnprocessed(messageTypeId, logDatabase);
		}

		/// <summary>
		/// Checks fragmentation first, because a fragmented message has no single blob to
		/// decompress. The fragmented path reads the whole part stream to the end. The other path
		/// always uses body id 0.
		/// </summary>
		public virtual string GetMessageBody(System.Guid messageGUID, LogDatabase logDatabase)
		{
			if (messageDataContext.SelectIsMessageFragmented(messageGUID, logDatabase))
			{
				MessageDataPartStream messageReader = new MessageDataPartStream(this._connectionString, messageGUID, _currentUser, logDatabase);
				return messageReader.GetMessageBodyStream().ReadToEnd();
			}
			else
			{
				DTASpyDecompressor mc = new DTASpyDecompressor();
				return mc.DecompressMessage(messageDataContext.SelectMessageBody(messageGUID, logDatabase, 0));
			}
		}

		/// <summary>
		/// Existence is tested by fetching body 0 and comparing it with null, so the full blob is
		/// loaded even though only its presence is used.
		/// </summary>
		public virtual bool MessageBodyExists(System.Guid messageGuid, string server, LogDatabase logDatabase)
		{
			return messageDataContext.SelectMessageBody(messageGuid, logDatabase, 0) != null;
		}

		/// <summary>
		/// This SelectMessageBody overload takes the part index before the log database. A missing
		/// part returns null rather than throwing, so callers must check the result before reading.
		/// </summary>
		public virtual StreamReader GetMessageBody(System.Guid messageGUID, int partIndex, LogDatabase logDatabase)
		{
			byte[] body = messageDataContext.SelectMessageBody(messageGUID, partIndex, logDatabase);

			if (body == null)
			{
				return null;
			}

			DTASpyDecompressor dtaspyDecompressor = new DTASpyDecompressor();
			return dtaspyDecompressor.DecompressMessageStreamReader(body);
		}

		/// <summary>
		/// bodyId only applies to unfragmented messages. A fragmented message always returns its
		/// full part stream. The caller receives an open StreamReader, or null when no blob exists.
		/// </summary>
		public virtual StreamReader GetMessageBodyStream(System.Guid messageGUID, LogDatabase logDatabase, int bodyId = 0)
		{
			if (messageDataContext.SelectIsMessageFragmented(messageGUID, logDatabase))
			{
				MessageDataPartStream messageReader = new MessageDataPartStream(_connectionString, messageGUID, _currentUser, logDatabase);
				return messageReader.GetMessageBodyStream();
			}

			byte[] body = messageDataContext.SelectMessageBody(messageGUID, logDatabase, bodyId);

			if (body == null)
			{
				return null;
			}

			DTASpyDecompressor dtaspyDecompressor = new DTASpyDecompressor();
			return dtaspyDecompressor.DecompressMessageStreamReader(body);
		}

		public Dictionary<string, string> GetMessageContext(System.Guid messageGUID, LogDatabase logDatabase)
		{
			bool isMessaging;
			// The isMessaging flag comes back from the same query and tells DecompressContext
			// which stored context format to expect.
			byte[] messageContext = messageDataContext.SelectMessageContext(messageGUID, logDatabase, out isMessaging);

			DTASpyDecompressor decompressor = new DTASpyDecompressor();
			Dictionary<string, string> context = decompressor.DecompressContext(messageContext, isMessaging);

			// Masking is applied here, so every context returned by this method has already passed
			// through ProtectContextValues.
			return ProtectContextValues(context);
		}

		/// <summary>
		/// Replaces protected values in place and returns the same dictionary instance. A null or
		/// empty dictionary is returned untouched, without reading the system parameter. Only keys
		/// already present are overwritten, and none are added. For example, a context
		/// {"Password":"x"} with a protected entry {Key:"Password", DisplayValue:null} becomes
		/// {"Password":"********"}.
		/// </summary>
		public Dictionary<string, string> ProtectContextValues(Dictionary<string, string> messageContext)
		{
			if (messageContext != null && messageContext.Count > 0)
			{
				SystemParameterManager systemParameterManager = new SystemParameterManager(this._connectionString, _currentUser);

				string securedValues = systemParameterManager.GetByKey(SystemParameterKeys.ProtectedContextValues).Value;
				var protectedValues = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SystemParameterProtectedContextValuesObject>>(securedValues);
				if (protectedValues.Count > 0)
				{
					foreach (var protectdValue in protectedValues)
					{
						if (messageContext.ContainsKey(protectdValue.Key))
							messageContext[protectdValue.Key] = protectdValue.DisplayValue ?? "********";
					}
				}
			}

			return messageContext;
		}

		public bool MessageContextExists(System.Guid messageGuid, string server, string database)
		{
			return messageDataContext.SelectMessageContext(messageGuid, server, database) != null;
		}

		/// <summary>
		/// Calculates the offset and page for the search
		/// </summary>
		public SearchData SearchCalculatePageAndOffset(SearchData searchData, long numberOfTrackedEvents, long totalNumberOfTrackedEvents, long resultSize)
		{
			// Defaults for the case where no new events were picked up: no offset, and the page
			// set to the last page.
			searchData.NumberOfItemsOffset = 0;
			searchData.Page = searchData.PageTotal;

			// Have we picked up some events? Lets display them using the offset
			var currentTrackedCount = totalNumberOfTrackedEvents - numberOfTrackedEvents;
			// currentTrackedCount is the number of events that arrived since the earlier count.
			if (currentTrackedCount > 0)
			{
				if (currentTrackedCount < searchData.NumberOfItemsStart && currentTrackedCount % searchData.NumberOfItems > 0)
				{
					// Worked example: NumberOfItems 10, NumberOfItemsStart 50 and 23 new events
					// give 23 % 10 = 3, so the offset is 10 - 3 = 7.
					searchData.NumberOfItemsOffset = searchData.NumberOfItems - currentTrackedCount % searchData.NumberOfItems;

				}

				// When offset is used - the page count is changed since the very last item changes the page
				long numberOfPages = (int)System.Math.Ceiling((float)((float)(searchData.NumberOfItemsOffset + currentTrackedCount) / (float)searchData.NumberOfItems));
				// Continuing the example: ceil((7 + 23) / 10) = 3 pages. A PageTotal of 5 gives
				// Page 2, and a PageTotal of 3 or less falls back to Page 1.
				if (searchData.PageTotal - numberOfPages > 0)
				{
					searchData.Page = searchData.PageTotal - numberOfPages;
				}
				else
				{
					searchData.Page = 1;
				}
			}

			// Fetch the actual events in the grid
			searchData.NumberOfItems = searchData.NumberOfItemsTotalToCollect - resultSize;

			// NumberOfItems has just been overwritten with the remaining count to collect. The
			// page size used above is gone once this method returns the same, mutated instance.
			return searchData;
		}
	}
}
