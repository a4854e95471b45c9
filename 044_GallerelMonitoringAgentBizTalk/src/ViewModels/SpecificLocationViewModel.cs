/*
 * Display data for one file copy at one location: icon, title, version, size text and two
 * timestamps rendered as strings.
 */
using System;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SpecificLocationViewModel : NamedItemViewModel
{
      public string Icon { get; set; }

      public string LocationsTitleText { get; set; }
      public string Version { get; set; }

      public string Size { get; set; }
      public DateTime DateModified { get; set; }
      public DateTime DateModifiedUTC { get; set; }
      /// <summary>
      /// "o" gives round-trip ISO 8601 text with fractional seconds, while ModifiedUTC uses the
      /// culture's default format with no conversion, so the two strings differ in shape.
      /// </summary>
      public string Modified { get => DateModified.ToString("o"); }
      public string ModifiedUTC { get => DateModifiedUTC.ToString(); }

      public bool IsNewer { get; internal set; }
}
