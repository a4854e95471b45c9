using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

/// <summary>
/// Interface for implementing a CustomField plugin that is used by the Gallerel EventLog Plugin Service.
/// Custom fields are used to extract data from monitored messages inside a Gallerel Monitor View.
/// </summary>
public interface ICustomFieldPluginMonitorView : ICustomFieldPluginBase
{
    /// <summary>
    /// Extracts values from the customized field plugin information using the specified resource and settings
    /// to identify the data that should be added to the monitor view.
    /// </summary>
    /// <param name="customValue">The customized field plugin information containing the value to process.</param>
    /// <param name="monitorView">The MonitorView containing the Resources with the name to look up.</param>
    /// <param name="settings">Settings</param>
    /// <returns>A list of key, field pairs containing field data, empty or in some cases notification information.</returns>
    List<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView monitorView, string settings);
}
