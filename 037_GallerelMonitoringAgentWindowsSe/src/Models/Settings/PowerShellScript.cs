/*
 * A script action has a display name, a description, the script text and an optional Guid. Its
 * constructor enables the action and sets every text field to an empty string. PowerShellScript
 * extends the action with a list of further user actions. Because the base constructor runs first,
 * a PowerShellScript also starts enabled with empty strings.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class PowerShellScriptAction : BasicOptions
{
    #region Constructors

    public PowerShellScriptAction()
    {
        Enabled = true;
        DisplayName = string.Empty;
        Description = string.Empty;
        Script = string.Empty;
    }

    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets or sets the Display name of the PowerShell script.
    /// </summary>
    /// <value>The Display name.</value>
    public string DisplayName { get; set; }

    /// <summary>
    ///     Gets or sets the script.
    /// </summary>
    /// <value>The script.</value>
    public string Script { get; set; }

    public Guid? Guid { get; set; }

    #endregion

    #region Static and Public Methods

    internal static PowerShellScriptAction DefaultSettings()
    {
        var result = new PowerShellScriptAction();

        return result;
    }

    #endregion
}

public class PowerShellScript : PowerShellScriptAction
{
    #region Constructors

    public PowerShellScript()
    {
        UserActions = [];
    }

    #endregion

    #region Public Properties

    public List<PowerShellScriptAction> UserActions { get; set; }

    #endregion

    #region Static and Public Methods

    internal static PowerShellScript DefaultSettings()
    {
        // The initializer replaces the list the constructor already created with another empty
        // list, so the result is the same as calling new.
        return new PowerShellScript
        {
            UserActions = []
        };
    }

    #endregion
}
