namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Input box paired with a copy-to-clipboard control.
    /// </summary>
    public class InputClipboardPart
    {

		/// <summary>Value in input box to be used with the clipboard.</summary>
		public string? Value { get; set; }

		/// <summary>Name of input element used for all ids and inputs.</summary>
		public string? Name { get; set; }

		/// <summary>Label / name of the input field.</summary>
		public string? Label { get; set; }
	}
}
