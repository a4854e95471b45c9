/*
 * Holds the fixed-width settings as a list of extraction entries; the constructor creates the list
 * empty, so a fresh model has no entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileFixedWidth.Models
{
    [Serializable]
    public class SettingsModel_FlatFileFixedWidth
    {
        public SettingsModel_FlatFileFixedWidth()
        {
            ExpressionFields = new List<ExpressionField>();
        }

        public List<ExpressionField> ExpressionFields { get; set; }
    }
}
