/*
 * Bit flags for a search field's state; each primary member is a distinct power of two, so several
 * can be combined with bitwise OR and tested with HasFlag.
 */
using System;

namespace Gallerel.Libraries.Model.Api.v4.FlowEventDetails
{
    /// <summary>
    /// State flags for an Event Details search field.
    /// </summary>
    [Flags]
    public enum FlowEventDetailsSearchFieldState
    {
        OK = 1,
        Warning = 2,
        Error = 4,
        Processed = 8,
        Global = 16,
        Optional = 32,
        Hidden = 64,
        HiddenForcedVisible = 128,
        Inactive = 256,
        HiddenValues = 512,
        ValuesOmitted = 1024,
        SuppressWarnings = 2048,
        MissingHighValue = 4096,
        CompletedWithoutHighValue = 8192,
        HighValue = 16384,
        /// <summary>
        /// The aliases add no bits; each shares an earlier member's value, so Private and Protected
        /// both equal HiddenValues (512).
        /// </summary>
        IsHidden = Hidden,
        ShowHiddenForTesting = HiddenForcedVisible,
        ExcludeHideOnDefault = Hidden,
        Protected = HiddenValues,
        Private = HiddenValues,
        ExtractionFailedNoValue = Warning,
        ExtractionFailedThrewException = Error,
        DataExistsInDatabase = Processed,
        /// <summary>
        /// Numbering resumes at 32768, the next free bit after HighValue (16384).
        /// </summary>
        DisplayFlowLink = 32768,
        DoesNotExist = 65536,
        ShowOnDefault = 131072
    }
}
