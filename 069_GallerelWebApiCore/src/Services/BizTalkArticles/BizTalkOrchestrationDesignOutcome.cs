/*
 * Carries the result of merging the Orchestration Design section into one orchestration article.
 * It holds the merged section text, the odx hash and design version, and whether the design was
 * fetched or changed. It also holds the design image's resource, asset, warning and source hash.
 */
namespace Gallerel.WebAPICore.Services.BizTalkArticles
{
    /// <summary>
    /// What merging the Orchestration Design section into one orchestration article produced.
    /// </summary>
    public sealed class BizTalkOrchestrationDesignOutcome
    {
        public string SectionBody { get; set; }
        public string OdxHash { get; set; }
        public int? DesignVersion { get; set; }
        public bool Fetched { get; set; }
        public bool Changed { get; set; }

        // The design image: its resource, the hash of what the diagram was rendered from,
        // and whether the article carries the image.
        public int? ResourceId { get; set; }
        public string ResourceName { get; set; }
        public string Warning { get; set; }
        public string ImageOdxHash { get; set; }
        public int? ImageAssetId { get; set; }
        /// <summary>
        /// Being nullable, this can tell an unset value apart from false.
        /// </summary>
        public bool? WithImage { get; set; }
    }
}
