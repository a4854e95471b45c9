using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Pairs one saved revision with the current state so a client can compare them before
	/// restoring.
	/// </summary>
	public class ArticleRevisionDetailDto
	{
		/// <summary>
		/// The selected historic snapshot (the state the article had when this revision was saved).
		/// </summary>
		public ArticleRevision Revision { get; set; }

		/// <summary>
		/// The article's current state.
		/// </summary>
		public ArticleRevision Current { get; set; }
	}
}
