/*
 * Holds the CSV search field settings; each property name matches an input in the settings schema,
 * and StaticValues.Default supplies the defaults.
 */
namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Models;

public class SettingsModel_FlatFileCsv
    {
        public int HeaderRows { get; set; }
        public string Fields { get; set; }
        public bool IgnoreMissingField { get; set; }
        public string Quote { get; set; }
        public string Delimiter { get; set; }
        public string Comment { get; set; }
    }
