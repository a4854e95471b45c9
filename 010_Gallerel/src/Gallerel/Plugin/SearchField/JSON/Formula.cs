/*
 * Search-field plugin that evaluates a formula expression against an event. ExtractValuesFromEvent
 * throws on a null or empty expression, then parses it with a new Parser and Lexer. It runs an
 * Extractor over the tree with the body stream, context properties, field values and current
 * connection-strings settings, and returns that Extractor's set of values. The other members give
 * fixed plugin metadata, and UpdateExpression returns the expression unchanged.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.Formula.Extractor;
using Gallerel.Plugin.SearchField.Formula.FormulaParser;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Gallerel.Plugin.SearchField.JSON
{
    public class Formula : SearchFieldContextBodyFieldExpressionType
    {
        /// <summary>
        /// Read through CurrentValue on every extraction, so each call sees the latest
        /// connection-strings settings.
        /// </summary>
        private readonly IOptionsMonitor<ConnectionStringsSettingsModel> _optionsMonitor;

        public Formula(IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor)
        {
            _optionsMonitor = optionsMonitor;
        }

        public override Guid PluginGUID => new("B3B1CF1A-2587-4143-A351-BA65488D9C4E");

        public override string Name => "Formula";

        public override string Description => "Extracts and transform data from events using a combination of functions. The plugin supports multiple formats, like XML, JSON, base64encoded strings";

        public override string WebSite => "https://www.vendor.example/";

        public override string? SettingsSchema => null;

        /// <summary>
        /// Taken from the file version of the assembly holding this type, looked up each time the
        /// property is read.
        /// </summary>
        public override string Version => FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(Formula))!.Location).FileVersion!;

        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream? bodyStream, IDictionary<string, object?> fieldValues)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentException("Expression is empty!");
            }

            // A new parser and lexer are made per call, so nothing parsed is reused between
            // events.
            var parser = new Parser(new Lexer());
            var tree = parser.Parse(new Source(expression));

            var ex = new Gallerel.Plugin.SearchField.Formula.Extractor.Extractor(bodyStream, contextProperties, fieldValues, this._optionsMonitor.CurrentValue);

            var result = ex.Extract(tree);

            return result;
        }

        public override string UpdateExpression(string expression)
        {
            return expression;
        }
    }
}
