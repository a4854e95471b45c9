/*
 * Groups scripts under one name, one authentication and an optional Guid. A new collection starts
 * enabled, with an empty name and description, PowerShellAuthentication.DefaultSettings as its
 * authentication and an empty script list. DefaultSettings only calls this constructor.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class PowerShellScriptCollection : BasicOptions
{
    #region Constructors

    public PowerShellScriptCollection()
    {
        Name = string.Empty;
        Description = string.Empty;
        Authentication = PowerShellAuthentication.DefaultSettings();
        PowerShells = [];

        Enabled = true;
    }

    #endregion

    #region Public Properties

    public string Name { get; set; }
    public PowerShellAuthentication Authentication { get; set; }
    public List<PowerShellScript> PowerShells { get; set; }

    public Guid? Guid { get; set; }

    #endregion

    #region Static and Public Methods

    internal static PowerShellScriptCollection DefaultSettings()
    {
        var result = new PowerShellScriptCollection();

        return result;
    }

    #endregion
}
