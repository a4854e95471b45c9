namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>Passed to MessageEncodingSourceIcon.cshtml. Drives the override/user display branch.</summary>
    public class MessageEncodingSourceIconPart
    {
        /// <summary>Angular expression resolving to the override flag. Truthy → fa-external-link, falsy → fa-info via ng-class. Example: NgSource="MessageTypeEncodingController.IsCharacterEncodingOverridable()".</summary>
        public string NgSource { get; set; }
    }
}
