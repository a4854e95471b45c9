/*
 * Holds per-rule e-mail options: subject overrides, recipients, and the monitoring states that
 * trigger a mail. The constructor and DefaultOptionsModel both start with an empty recipient list
 * and every send flag on. Only the factory sets Version to "1". Both override flags start false.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Plugin.Alarm.EmailOptions.Models
{
    public class OptionsModel
    {
        #region Constructors/Destructors

        public OptionsModel()
        {
            // Starting with an empty, non-null list lets recipients be added without a null check.
            MailTo = new List<MailTo>();
            UseDefaultSendOn = true;
            SendOnOK = true;
            SendOnWarning = true;
            SendOnError = true;
            SendOnUnavailable = true;
            SendOnSourceError = true;
        }
       
        public static OptionsModel DefaultOptionsModel()
        {
            return new OptionsModel
            {
                Version = "1",
                MailTo = new List<MailTo>(),
                UseDefaultSendOn = true,
                SendOnOK = true,
                SendOnWarning = true,
                SendOnError = true,
                SendOnUnavailable = true,
                SendOnSourceError = true
            };
        }

        #endregion


        /// <summary>
        /// Version stays null when the model is built through the constructor rather than
        /// DefaultOptionsModel.
        /// </summary>
        public string Version { get; set; }
        public bool OverrideDefaultSubject { get; set; }
        public string Subject { get; set; }
        public string RecurrenceSubject { get; set; }
        public bool OverrideDefaultMailTo { get; set; }
        public List<MailTo> MailTo { get; set; }
        public bool UseDefaultSendOn { get; set; }

        public bool SendOnOK { get; set; }
        public bool SendOnWarning { get; set; }
        public bool SendOnError { get; set; }
        public bool SendOnUnavailable { get; set; }

        public bool SendOnSourceError { get; set; }
    }
}
