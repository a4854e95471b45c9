using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class SharedAsset {
      public int SharedAssetId { get; set; }
      public string Name { get; set; } = string.Empty;
      public string Title { get; set; }
      public string Description { get; set; }
      public string AltText { get; set; }
      public string FileName { get; set; } = string.Empty;
      public int FileSize { get; set; }
      public string ContentType { get; set; } = string.Empty;
      public int? Width { get; set; }
      public int? Height { get; set; }
      public bool IsDeleted { get; set; }
      public DateTime Created { get; set; }
      public DateTime Changed { get; set; }
      public string CreatedBy { get; set; } = string.Empty;
      public string ChangedBy { get; set; } = string.Empty;

      /// <summary>
      /// Media kind / asset type. Defaults to <see cref="AssetKind.Image"/> so existing rows and callers
      /// continue to behave as image assets.
      /// </summary>
      public AssetKind AssetKind { get; set; } = AssetKind.Image;

      /// <summary>
      /// Author/licensor name for copyright attribution. Null/empty means no attribution
      /// declared.
      /// </summary>
      public string CopyrightText { get; set; }

      /// <summary>
      /// Optional URL to the author profile / license page.
      /// </summary>
      public string CopyrightUrl { get; set; }

      /// <summary>
      /// Starts as an empty list rather than null, so callers can add tags without a null check.
      /// </summary>
      public List<Tag> Tags { get; set; } = new List<Tag>();
   }
}
