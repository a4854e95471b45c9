/*
 * Rolls the part statuses of every module into totals per status code, once over all parts and
 * once over promoted parts only. Both getters rebuild the totals from Modules on each read, and a
 * null Modules or null Parts list counts as zero.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.Status;

/// <summary>
/// A status indicator for the Shuttle module.
/// </summary>
public class ShuttleStatus
{
	/// <summary>
	/// Gets or sets the Modules Status model.
	/// </summary>
	public List<ModuleStatus> Modules { get; set; }

	/// <summary>
	/// Gets Total Count of PartStatusCodes.
	/// </summary>
	public ModuleStatusCount TotalCount
	{
		get
		{
			return new ModuleStatusCount()
			{
				Information = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.INFORMATION)),
				Warning = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.WARNING)),
				Error = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.ERROR)),
				Critical = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.CRITICAL))
			};
		}
	}

	/// <summary>
	/// Gets Total Count of Promoted PartStatusCodes.
	/// </summary>
	public ModuleStatusCount PromotedCount
	{
		get
		{
			// Builds the same totals as TotalCount but passes onlyPromoted, so parts that are not
			// promoted are left out.
			return new ModuleStatusCount()
			{
				Information = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.INFORMATION, true)),
				Warning = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.WARNING, true)),
				Error = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.ERROR, true)),
				Critical = Modules == null ? 0 : Modules.Sum(m => this.Count(m.Parts, PartStatusCode.CRITICAL, true))
			};
		}
	}

	/// <summary>
	/// Sums each matching part's own Count field rather than counting parts, so a part with Count 3
	/// adds 3 and one with Count 0 adds nothing.
	/// </summary>
	private int Count(List<PartStatus> parts, PartStatusCode type, bool onlyPromoted = false)
	{
		if (parts == null)
		{ return 0; }

		if (onlyPromoted)
		{
			// HasFlag matches when all bits of type are set in Status, so one part may add to more
			// than one code's total. Parts with NOTHING_TO_MONITOR are skipped first.
			return parts.Where(p => p.IsPromoted && p.Status != PartStatusCode.NOTHING_TO_MONITOR && p.Status.HasFlag(type)).Sum(p => p.Count);
		}
		else
		{
			return parts.Where(p => p.Status != PartStatusCode.NOTHING_TO_MONITOR && p.Status.HasFlag(type)).Sum(p => p.Count);
		}
	}
}
