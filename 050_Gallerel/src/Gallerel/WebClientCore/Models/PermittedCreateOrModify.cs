/*
 * Turns two permission flags and two AngularJS expressions into ng-show, ng-hide, ng-if and
 * ng-disabled attributes for Razor pages. Every builder follows one precedence. Both permissions
 * impose no restriction, giving an empty attribute or just the caller's own condition. Create
 * alone gates on the create expression, modify alone gates on the modify expression, and neither
 * gives a fixed hidden or disabled state. The builders return HtmlString, so views write the
 * result without encoding. Nothing is cached: flags and expressions can be set in any order, and
 * each read computes its result from the values current at that moment.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models;

/// <summary>
/// Helper class for managing permission states for create and modify operations in the UI.
/// Provides AngularJS-compatible boolean expressions for conditional rendering.
/// </summary>
public class PermittedCreateOrModify
{
    /// <summary>
    /// Raw create expression. The attribute builders read this field directly after checking the
    /// flags themselves, while the public NgShowCreate getter masks it.
    /// </summary>
    private string ngShowCreate;
    /// <summary>
    /// Raw modify expression, used the same way as ngShowCreate.
    /// </summary>
    private string ngShowModify;

    // Server-side permission flags
    
    /// <summary>
    /// Gets or sets whether the user has permission to create items.
    /// When false, NgShowCreate returns "false".
    /// </summary>
    public bool IsPermittedCreate { get; set; }

    /// <summary>
    /// Gets or sets whether the user has permission to modify items.
    /// When false, NgShowModify returns "false".
    /// </summary>
    public bool IsPermittedModify { get; set; }

    // Computed properties for UI logic

    /// <summary>
    /// Gets a value indicating whether the user has neither create nor modify permission.
    /// </summary>
    public bool NotPermitted
    {
        get
        {
            // Both flags false is the case where every builder falls through to its fixed branch,
            // such as ng-hide="true".
            return !this.IsPermittedCreate && !this.IsPermittedModify;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the user has both create and modify permissions.
    /// </summary>
    public bool IsPermitted
    {
        get
        {
            // Every builder checks this first, so with both flags true the create-only and
            // modify-only branches never run.
            return this.IsPermittedCreate && this.IsPermittedModify;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the user has create or modify permission.
    /// </summary>
    public bool IsPermittedCreateOrModify
    {
        get
        {
            // True if either flag is set, and false only when NotPermitted is true.
            return this.IsPermittedCreate || this.IsPermittedModify;
        }
    }

    // AngularJS rendering properties

    /// <summary>
    /// Gets or sets the AngularJS expression for create permission.
    /// Returns "false" if IsPermittedCreate is false, otherwise returns the configured expression.
    /// </summary>
    public string NgShowCreate
    {
        get
        {
            // Masking: with "isNew" stored and IsPermittedCreate false, this returns "false". A
            // view binding ng-show to it then hides the element whatever the stored expression
            // says.
            return this.IsPermittedCreate ? this.ngShowCreate : "false";
        }

        set
        {
            // Stored without looking at the flag; the flag is applied only when the value is read.
            this.ngShowCreate = value;
        }
    }

    /// <summary>
    /// Gets or sets the AngularJS expression for modify permission.
    /// Returns "false" if IsPermittedModify is false, otherwise returns the configured expression.
    /// </summary>
    public string NgShowModify
    {
        get
        {
            // Same masking as NgShowCreate, keyed on the modify flag.
            return this.IsPermittedModify ? this.ngShowModify : "false";
        }

        set
        {
            // Stored unmasked, like the create setter.
            this.ngShowModify = value;
        }
    }

    /// <summary>
    /// Gets the AngularJS ng-disabled attribute based on permission state.
    /// Returns empty string if user has both permissions (form is editable).
    /// Returns "!expression" if user has only one permission.
    /// </summary>
    public HtmlString NgDisabled =>
        this.IsPermitted ? HtmlString.Empty
        : this.IsPermittedCreate ? new HtmlString($"ng-disabled=\"!{this.ngShowCreate}\"")
        : this.IsPermittedModify ? new HtmlString($"ng-disabled=\"!{this.ngShowModify}\"")
        : new HtmlString($"ng-disabled=\"true\"");

    /// <summary>
    /// Gets the AngularJS ng-disabled attribute combined with a custom AngularJS parameter.
    /// If user has both permissions, returns the custom parameter.
    /// If user has only one permission, combines custom parameter with the permission check using ||.
    /// </summary>
    /// <param name="angularParameter">The AngularJS expression to combine with permission check</param>
    /// <returns>HtmlString with combined ng-disabled attribute</returns>
    internal HtmlString NgDisabledParameter(string angularParameter)
    {
        if (this.IsPermitted)
        {
            // Both permissions: only the caller's condition can disable the control, e.g. "busy"
            // gives ng-disabled="busy".
            return new HtmlString($"ng-disabled=\"{angularParameter}\"");
        }
        else if (this.IsPermittedCreate)
        {
            // Create only: with ngShowCreate "isNew" and parameter "busy", this yields
            // ng-disabled="busy || !isNew". The control is then enabled only while the item is new
            // and not busy.
            return new HtmlString($"ng-disabled=\"{angularParameter} || !{this.ngShowCreate}\"");
        }
        else if (this.IsPermittedModify)
        {
            // Reached only when create is false and modify is true.
            return new HtmlString($"ng-disabled=\"{angularParameter} || !{this.ngShowModify}\"");
        }
        else
        {
            // No permission: the caller's condition is dropped and the control is always disabled.
            return new HtmlString("ng-disabled=\"true\"");
        }
    }

    /// <summary>
    /// Gets the AngularJS ng-disabled attribute for Select2 dropdowns based on permission state.
    /// Returns empty string if user has both permissions.
    /// Returns "!expression" if user has only one permission.
    /// </summary>
    public HtmlString NgDisabledSelect2 =>
        this.IsPermitted ? HtmlString.Empty
        : this.IsPermittedCreate ? new HtmlString($"ng-disabled=\"!{this.ngShowCreate}\"")
        : this.IsPermittedModify ? new HtmlString($"ng-disabled=\"!{this.ngShowModify}\"")
        : new HtmlString("ng-disabled=\"true\"");

    /// <summary>
    /// Gets the AngularJS ng-disabled attribute for Select2 dropdowns combined with a custom AngularJS parameter.
    /// If user has both permissions, returns the custom parameter.
    /// If user has only one permission, combines custom parameter with the permission check using ||.
    /// </summary>
    /// <param name="angularParameter">The AngularJS expression to combine with permission check</param>
    /// <returns>HtmlString with combined ng-disabled attribute</returns>
    internal HtmlString NgDisabledSelect2Parameter(string angularParameter)
    {
        // Gives exactly the same strings as NgDisabledParameter for every input and flag
        // combination.
        if (this.IsPermitted)
        {
            return new HtmlString($"ng-disabled=\"{angularParameter}\"");
        }
        else if (this.IsPermittedCreate)
        {
            return new HtmlString($"ng-disabled=\"{angularParameter} || !{this.ngShowCreate}\"");
        }
        else if (this.IsPermittedModify)
        {
            return new HtmlString($"ng-disabled=\"{angularParameter} || !{this.ngShowModify}\"");
        }
        else
        {
            return new HtmlString("ng-disabled=\"true\"");
        }
    }

    /// <summary>
    /// Gets the AngularJS ng-hide attribute based on permission state.
    /// Returns empty string if user has both create and modify permissions.
    /// Returns "!expression" if user has just one permission.
    /// Returns "ng-hide=\"true\"" if user has no permissions.
    /// </summary>
    public HtmlString NgHide =>
        this.IsPermitted ? HtmlString.Empty
        : this.IsPermittedCreate ? new HtmlString($"ng-hide=\"!{this.ngShowCreate}\"")
        : this.IsPermittedModify ? new HtmlString($"ng-hide=\"!{this.ngShowModify}\"")
        : new HtmlString($"ng-hide=\"true\"");

    /// <summary>
    /// Gets the AngularJS expression for conditional visibility.
    /// Returns "true" if user has both permissions.
    /// Returns the configured expression if only one permission is set.
    /// Returns "false" if no permissions are set.
    /// </summary>
    public string NgShowExpression
    {
        get
        {
            // Returns a bare expression rather than an attribute, so the unrestricted case is the
            // literal "true" instead of an empty string.
            if (this.IsPermitted)
            {
                return "true";
            }

            if (this.IsPermittedCreate)
            {
                // Uses the raw field rather than the masked getter, because the flag was already
                // checked above.
                return this.ngShowCreate;
            }

            if (this.IsPermittedModify)
            {
                return this.ngShowModify;
            }

            // For example, both flags false yields "false" whatever expressions are stored.
            return "false";
        }
    }

    /// <summary>
    /// Gets the AngularJS ng-show attribute that combines both create and modify permissions.
    /// Returns "ng-show=\"ngShowCreateExpression || ngShowModifyExpression\"".
    /// Used when you want to show an element if the user can create OR modify.
    /// </summary>
    public HtmlString NgShowCreatedOrModify
    {
        get
        {
            // Reads both masked getters. Create "isNew" and modify "canEdit" give
            // ng-show="isNew || canEdit" only when both flags are true; a false flag contributes "false".
            return new HtmlString($"ng-show=\"{this.NgShowCreate} || {this.NgShowModify}\"");
        }
    }

    /// <summary>
    /// Gets the AngularJS ng-show attribute based on permission state.
    /// Returns empty string if user has both permissions.
    /// Returns "expression" if user has only one permission.
    /// Returns "ng-show=\"false\"" if user has no permissions.
    /// </summary>
    public HtmlString NgShow =>
        this.IsPermitted ? HtmlString.Empty
        : this.IsPermittedCreate ? new HtmlString($"ng-show=\"" + this.ngShowCreate + "\"")
        : this.IsPermittedModify ? new HtmlString($"ng-show=\"{this.ngShowModify}\"")
        : new HtmlString("ng-show=\"false\"");

    /// <summary>
    /// Gets the AngularJS ng-if attribute based on permission state.
    /// Returns empty string if user has both permissions.
    /// Returns "expression" if user has only one permission.
    /// Returns "ng-if=\"false\"" if user has no permissions.
    /// </summary>
    public HtmlString NgIf =>
        this.IsPermitted ? HtmlString.Empty
        : this.IsPermittedCreate ? new HtmlString($"ng-if=\"{this.ngShowCreate}\"")
        : this.IsPermittedModify ? new HtmlString($"ng-if=\"{this.ngShowModify}\"")
        : new HtmlString("ng-if=\"false\"");
}
