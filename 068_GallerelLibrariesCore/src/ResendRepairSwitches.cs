/*
 * Holds the two global Resend and Repair switches read from system parameters and answers, per
 * action, which switch blocks it. Read builds an immutable instance. BlockingParameter is the one
 * rule that IsBlocked, RefusalMessage and ApplyTo all derive from, so button state, refusal text
 * and published permissions agree.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core;

/// <summary>
/// The two System Parameters that turn Resend and Repair off for everybody, admins included.
/// Shared by everything that decides whether the action happens &mdash; Studio's message buttons, Studio's
/// Deliveries batch pickers, and the REST API &mdash; so a switch can never be enforced in one place and
/// forgotten in another.
///
/// The switch beats the permission. An operator who still holds Resend or Repair is not permitted while
/// the switch is off, and the API says so the same way. Permissions.IsActionPermitted is not somewhere to
/// gate an endpoint: it answers an admin who has never been granted anything with yes.
/// </summary>
public sealed class ResendRepairSwitches
{
	/// <summary>
	/// Every gate open. The state before the switches existed, and what a manager that says nothing
	/// about them behaves like.
	/// </summary>
	public static readonly ResendRepairSwitches AllOn = new(allowResubmit: true, allowRepair: true);

	/// <summary>
	/// Both properties are get-only, so an instance, the shared AllOn included, never changes after
	/// it is built.
	/// </summary>
	public ResendRepairSwitches(bool allowResubmit, bool allowRepair)
	{
		AllowResubmit = allowResubmit;
		AllowRepair = allowRepair;
	}

	public bool AllowResubmit { get; }

	public bool AllowRepair { get; }

	/// <summary>
	/// Reads both switches off the parameter store. A key that is missing counts as on, like any other
	/// value that is not `false`.
	/// </summary>
	public static ResendRepairSwitches Read(SystemParameterManager systemParameterManager)
	{
		if (systemParameterManager is null)
		{
			throw new ArgumentNullException(nameof(systemParameterManager));
		}

		// A missing parameter row gives null through the ?. operator, so it counts as on. Example
		// values: " FALSE " reads as off after trimming, while null, "0" and "no" all read as on.
		return new ResendRepairSwitches(
			IsOn(systemParameterManager.GetByKey(SystemParameterKeys.AllowResubmit)?.Value),
			IsOn(systemParameterManager.GetByKey(SystemParameterKeys.AllowRepair)?.Value));
	}

	/// <summary>
	/// Off only for `false`. Anything else reads as on, so a row left with nothing in it cannot close
	/// Resend or Repair for everybody.
	/// </summary>
	public static bool IsOn(string value)
		=> !string.Equals(value?.Trim(), "false", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// The name of the parameter that has this action switched off, or <see langword="null"/> for an
	/// action that is not one of the switched ones. Resend is read here too: a Repair goes through the
	/// Resend helper and a single Repair flags a Resend on the same message, so a switch that left
	/// Resend off but Repair on would starve Repair of its prerequisite.
	/// </summary>
	public string BlockingParameter(PermissionObjectTypes action)
	{
		if (action == PermissionObjectTypes.MessageResend)
		{
			return AllowResubmit ? null : SystemParameterKeys.AllowResubmit;
		}

		if (action == PermissionObjectTypes.MessageRepair)
		{
			// Resend is checked first, so with both switches off a Repair names AllowResubmit, not
			// AllowRepair.
			if (!AllowResubmit)
			{
				return SystemParameterKeys.AllowResubmit;
			}

			return AllowRepair ? null : SystemParameterKeys.AllowRepair;
		}

		// Any other action is never blocked here.
		return null;
	}

	/// <inheritdoc cref="BlockingParameter"/>
	public bool IsBlocked(PermissionObjectTypes action) => BlockingParameter(action) != null;

	/// <summary>
	/// The story a caller shows a user, or <see langword="null"/> when the action is not closed. The verb
	/// is derived from the action rather than handed in, so a button and the server behind it cannot speak
	/// about the same switch with two different words.
	/// </summary>
	public string RefusalMessage(PermissionObjectTypes action)
	{
		var parameter = BlockingParameter(action);
		if (parameter == null)
		{
			return null;
		}

		// Only Resend and Repair reach this line, so any action that is not Repair is Resend. A
		// Repair blocked by the Resend switch gets the verb Repair, but the message names the
		// AllowResubmit key.
		var verb = action == PermissionObjectTypes.MessageRepair ? "Repair" : "Resend";
		return $"{verb} is turned off for everyone by the System Parameter '{parameter}'.";
	}

	/// <summary>
	/// <paramref name="permissions"/> with a <see langword="false"/> row added for every action this
	/// switches off. A caller that publishes permissions from somewhere without a request &mdash; a REST
	/// response envelope, a websocket alert &mdash; goes through this so the document says what the API
	/// will say, instead of granting an action the server then refuses. Missing rows already count as a
	/// refusal; these rows name the cause.
	/// </summary>
	public List<Permission> ApplyTo(List<Permission> permissions)
	{
		// Makes a shallow copy: the caller's list is not modified, and a null list becomes an
		// empty one.
		var result = permissions == null ? [] : new List<Permission>(permissions);

		foreach (var action in new[] { PermissionObjectTypes.MessageResend, PermissionObjectTypes.MessageRepair })
		{
			// Rows already present are kept, including any true row for the same action. The false
			// rows are added at the end, Resend before Repair.
			if (IsBlocked(action))
			{
				result.Add(new Permission { ObjectType = action, Permitted = false });
			}
		}

		return result;
	}
}
