/*
 * Defines the page-size dropdown options and the normalization of instance-list query-string
 * input. InstanceListQuery.Create clamps the page, limits page size to the allowed set, reads the
 * sort word and trims the filter. Handlers therefore get values in known ranges without repeating
 * these checks.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class PageSizeOption.
	/// </summary>
	public class PageSizeOption
	{
		public int Size { get; set; }
		/// <summary>
		/// ActiveClass is raw text for the option's markup class, and nothing here derives it from
		/// the current page size.
		/// </summary>
		public string ActiveClass { get; set; }
	}

	/// <summary>
	/// Raw query-string inputs for the instance-list endpoints, used by the
	/// shared sort / page-size / filter handlers so each category controller does not have
	/// to repeat the same query-string extraction.
	/// </summary>
	public class InstanceListQuery
	{
		/// <summary>
		/// Default number of instances per page. Kept in sync with the dropdown options.
		/// </summary>
		public const int DefaultPageSize = 25;

		/// <summary>
		/// Sort identifier: newest = descending (default).
		/// </summary>
		public const string SortNewest = "newest";

		/// <summary>
		/// Sort identifier: oldest = ascending.
		/// </summary>
		public const string SortOldest = "oldest";

		/// <summary>
		/// 1-based page index requested by the operator. <c>1</c> when not specified.
		/// </summary>
		public int Page { get; set; } = 1;

		/// <summary>
		/// Page size applied to the response.
		/// </summary>
		public int PageSize { get; set; } = DefaultPageSize;

		/// <summary>
		/// Sort direction. False (default) = newest first (descending); true = oldest first (ascending).
		/// </summary>
		public bool OldestFirst { get; set; }

		/// <summary>
		/// Cross-page search filter. <c>null</c> when not specified or empty.
		/// Matched against application, receive location, send port and service instance id.
		/// </summary>
		public string Filter { get; set; }

		/// <summary>
		/// Builds an <see cref="InstanceListQuery"/> from raw query-string values.
		/// Validates page-size against <see cref="PageSizes"/> and falls back to the default.
		/// </summary>
		public static InstanceListQuery Create(int page, int pageSize, string sort, string filter)
		{
			// Each input is normalized on its own. Page 0 or -3 becomes 1, and larger pages pass
			// unchanged with no upper bound. A page size of 30 falls back to 25, while 50 stays
			// 50. Only "oldest" in any letter case sets OldestFirst, and "newest", null or any
			// other word means newest first. A filter of "  abc " becomes "abc", and null or
			// whitespace becomes null. PageSizes is static, so it is initialized before Create
			// reads it even though it is declared below.
			return new InstanceListQuery
			{
				Page = page <= 0 ? 1 : page,
				PageSize = System.Linq.Enumerable.Contains(PageSizes, pageSize) ? pageSize : DefaultPageSize,
				OldestFirst = string.Equals(sort, SortOldest, System.StringComparison.OrdinalIgnoreCase),
				Filter = string.IsNullOrWhiteSpace(filter) ? null : filter.Trim(),
			};
		}

		/// <summary>
		/// Allowed page sizes exposed in the dropdown. Anything else falls back to <see cref="DefaultPageSize"/>.
		/// </summary>
		public static readonly int[] PageSizes = new[] { 25, 50, 100 };
	}
}
