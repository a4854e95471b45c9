/*
 * Answers whether a reference points at a real target by querying the database for each kind.
 * Snippets and article links look up an article by numeric id or slug, and
 * ReferenceTargetClassifier turns the result into a status, checking the Partial type for
 * snippets. Images and files look up shared assets by id or by name. Icons resolve by numeric id
 * only and can only be Resolved or Missing. The asynchronous repository calls are waited on
 * synchronously, because every method of the interface returns a status directly.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// The production <see cref="IDocumentReferenceTargets"/>: answers "does this reference
/// point at something real" from the DB (the health report is DB-backed).
/// </summary>
public sealed class DalDocumentReferenceTargets : IDocumentReferenceTargets
{
	private readonly Articles articles;
	private readonly SharedAssetRepository sharedAssets;
	private readonly IconAssets iconAssets;

	public DalDocumentReferenceTargets(string databaseConnectionString, string currentUser)
	{
		this.articles = new Articles(databaseConnectionString, currentUser);
		this.sharedAssets = new SharedAssetRepository(databaseConnectionString, currentUser);
		this.iconAssets = new IconAssets(databaseConnectionString, currentUser);
	}

	/// <summary>
	/// A snippet is a partial-type article reachable by id or slug.
	/// </summary>
	public ReferenceTargetStatus Snippet(string token)
		=> ReferenceTargetClassifier.Classify(this.FindArticle(token), ArticleDocumentType.Partial);

	/// <summary>
	/// A cross-document link target: any article, by id or slug.
	/// </summary>
	public ReferenceTargetStatus Article(string token)
		=> ReferenceTargetClassifier.Classify(this.FindArticle(token), expectedDocumentType: null);

	public ReferenceTargetStatus Image(string token)
		=> this.Asset(token, AssetKind.Image);

	public ReferenceTargetStatus File(string token)
		=> this.Asset(token, AssetKind.File);

	/// <summary>
	/// Icon references are icon asset ids and resolve by id only.
	/// </summary>
	public ReferenceTargetStatus Icon(string token)
		=> int.TryParse(token, out var id) && this.iconAssets.SelectByIdAsync(id).GetAwaiter().GetResult() is not null
			? ReferenceTargetStatus.Resolved
			: ReferenceTargetStatus.Missing;

	/// <summary>
	/// A token that parses as an integer is only ever looked up by id, so a slug made only of
	/// digits never reaches SelectBySlug.
	/// </summary>
	private Article FindArticle(string token)
		=> int.TryParse(token, out var id)
			? this.articles.SelectById(id)
			: this.articles.SelectBySlug(token);

	/// <summary>
	/// Assets are found by id when the token is numeric. Otherwise GetAll's results are searched
	/// for a name equal to the token, ignoring case, so a search hit with a different name counts
	/// as not found. A null asset goes to the classifier with the expected kind.
	/// </summary>
	private ReferenceTargetStatus Asset(string token, AssetKind expected)
	{
		SharedAsset? asset = int.TryParse(token, out var id)
			? this.sharedAssets.GetById(id).GetAwaiter().GetResult()
			: this.sharedAssets
				.GetAll(token, null, 1, 50, true)
				.GetAwaiter()
				.GetResult()
				.Item1
				.FirstOrDefault(a => string.Equals(a.Name, token, StringComparison.OrdinalIgnoreCase));

		return ReferenceTargetClassifier.Classify(asset, expected);
	}
}
