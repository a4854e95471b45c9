using Gallerel.WebClientCore.Models.Parts.Filters.Base;
using System;
using System.Threading;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
	/// <summary>
	/// Process-wide counter that generates numbers for element ids that were not set.
	/// </summary>
	public sealed class SingletonId
	{
		/// <summary>
		/// Lazy&lt;T&gt; creates the single instance once and thread-safely.
		/// </summary>
		private static readonly Lazy<SingletonId> _lazy =
			new Lazy<SingletonId>(() => new SingletonId());

		public static SingletonId Instance { get { return _lazy.Value; } }

		/// <summary>
		/// Shared by every request in the process.
		/// </summary>
		private long Counter = 0;
		private SingletonId()
		{
		}

		/// <summary>
		/// Returns 1 to 10001 and then starts again at 1. Ids can therefore repeat after about
		/// 10,000 calls. The reset check and the increment are separate steps, not one atomic
		/// action.
		/// </summary>
		public long GetNext()
		{
			if (Counter > 10000)
			{
				Counter = 0;
			}
			// Interlocked keeps concurrent increments from being lost.
			return Interlocked.Increment(ref Counter);
		}
	}
	/// <summary>
	/// Parts based rendering for IncludeDeleted.cshtml
	/// </summary>
	/// 
	/// <example>
	/// A simple example of how to generate an IncludeDeleted filter related Parts for Filters:
	/// <code>
	/// <![CDATA[
	/// var activeComponent = new IncludeDeletedPart()
	///     {
	///         DisplayName = "Active",
	///     };
	///     Model.IncludeFilters.Add(activeComponent);
	/// ]]>
	/// </code>
	/// </example>
	public class IncludeDeletedPart : BaseFilterPart
	{
		/// <summary>If set, Text Description links are displayed otherwise checkbox based filtering is implemented.</summary>
		public bool IncludeDescription { get; set; } = true;
		/// <summary>
		/// Empty until the Id is first read or set.
		/// </summary>
		private string InternalId = string.Empty;

		/// <summary>
		/// On first read it generates an id such as "IncludeDeleted42" and keeps it. Later reads
		/// return the same value.
		/// </summary>
		public string Id
		{
			get
			{
				if (string.IsNullOrWhiteSpace(InternalId))
				{
					InternalId = $"IncludeDeleted{SingletonId.Instance.GetNext()}";
				}
				return InternalId;
			}
			// Setting an empty or whitespace value makes the next read generate a new id.
			set => InternalId = value;
		}

		/// <summary>Description / display name of the filter.</summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Renders the lighter visual variant of the filter.
		/// </summary>
		public bool IsLight { get; set; }
	}

	/// <summary>
	/// For Notifications + Old Notifications...
	/// </summary>
	public class ShowOldUserNotifications : BaseFilterPart
	{
		/// <summary>
		/// Empty until the Id is first read or set.
		/// </summary>
		private string InternalId = string.Empty;

		/// <summary>
		/// Same rule as IncludeDeletedPart, but with the prefix "IncludeInactive".
		/// </summary>
		public string Id
		{
			get
			{
				if (string.IsNullOrWhiteSpace(InternalId))
				{
					InternalId = $"IncludeInactive{SingletonId.Instance.GetNext()}";
				}
				return InternalId;
			}
			set => InternalId = value;
		}

		/// <summary>Description / display name of the filter.</summary>
		public string DisplayName { get; set; }
	}
}
