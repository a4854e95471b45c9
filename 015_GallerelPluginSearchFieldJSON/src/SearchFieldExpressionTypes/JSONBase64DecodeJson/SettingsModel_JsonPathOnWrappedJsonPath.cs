/*
 * Holds the two strings that configure the JSON path decoder, a JSON path and an expression for
 * the wrapped content, as a serializable model with no behavior.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSONBase64DecodeJson
{
    [Serializable]
    public class SettingsModel_JsonPathOnWrappedJsonPath
    {
        public string JsonPath { get; set; }

        public string JsonOnWrapped { get; set; }
    }

}
