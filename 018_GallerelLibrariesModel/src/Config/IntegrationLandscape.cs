/*
 * Keeps an integration's landscape diagram layout as one JSON string in Positions and converts it
 * to and from lists of IntegrationLandscapePosition. SetPositions always writes the current shape:
 * each entry has "id", "type", "x" and "y", and "h", "w" and "properties" only when they are set.
 * TryGetPositions first tries a direct deserialization of that shape. If that throws, it walks the
 * JSON token by token to read an older shape that used "width" and "height" and could hold numbers
 * as strings such as "120px", which TryGetIntValueFromString turns into integers. Both methods
 * report failure through their bool result instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// A serializeable object that holds an Integration Landscape for an Integration.
    /// </summary>
    [Serializable]
    public class IntegrationLandscape : ConfigActiveDeletedItem
    {
        /// <summary>
        /// New landscapes start as active; IsActive comes from ConfigActiveDeletedItem.
        /// </summary>
        public IntegrationLandscape()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// Get or set Id for object.
        /// </summary>
        public int? IntegrationLandscapeId { get; set; }

        /// <summary>
        /// Get or set the Display Mode for Audit.
        /// </summary>
        public IntegrationLandscapeDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Get or set the Positions of each Entry point.
        /// </summary>
        public string Positions { get; set; }

        /// <summary>
        /// Get or set reference to the parent Integration object.
        /// </summary>
        public Integration Integration { get; set; }

        /// <summary>
        /// Serializes Integration Landscape Positions as JSON.
        /// </summary>
        /// <param name="integrationLandscapePositions"></param>
        /// <returns></returns>
        public bool SetPositions(List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            try
            {
                // Null Height, Width and Properties are left out of the output through
                // DefaultValueHandling.Ignore on those properties, while id, type, x and y are
                // always written, even when they are zero.
                this.Positions = JsonConvert.SerializeObject(integrationLandscapePositions);

                return true;
            }
            catch // Do not care!
            { }

            // Reached only when serialization threw; Positions then keeps its previous value.
            return false;
        }

        /// <summary>
        /// Gets a list of Integration Landscape Positions from serialized JSON.
        /// </summary>
        /// <param name="integrationLandscapePositions"></param>
        /// <returns></returns>
        /// <remarks>Can parse old format.</remarks>
        public bool TryGetPositions(out List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            // Any exception from the typed read, including a shape mismatch, falls through to the
            // older-format reader below rather than reaching the caller.
            try
            {
                // Unknown keys make the typed read throw, so older data with "width" or "height"
                // keys, or with values that fail to convert, such as "120px" in x or an array
                // under "properties", reaches the fallback.
                integrationLandscapePositions = JsonConvert.DeserializeObject<List<IntegrationLandscapePosition>>(this.Positions, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });

                return true;
            }
            catch (Exception ex)
            {
                // Try to parse old format.
                try
                {
                    // Entries are gathered in a separate list so the out parameter is assigned
                    // only after the whole array has been read; an exception part way through
                    // skips to the null assignment at the end.
                    List<IntegrationLandscapePosition> integrationLandscapePositions2 = new List<IntegrationLandscapePosition>();

                    // JArray.Parse throws when Positions is not a JSON array, which ends in the
                    // false result below.
                    var positions = JArray.Parse(this.Positions);

                    foreach (JToken item in positions)
                    {
                        // Non-object entries and empty objects are skipped; the HasValues check
                        // also makes sure item.First is non-null before the do-while loop reads
                        // it.
                        if (item.HasValues && item.Type == JTokenType.Object)
                        {
                            // Keys that are missing from the entry keep their defaults: 0 for Id,
                            // Left and Top, the zero value of RepositoryTypes for Type, and null
                            // for Height, Width and Properties.
                            IntegrationLandscapePosition integrationLandscapePosition = new IntegrationLandscapePosition();

                            JToken token = item.First;

                            // Loop over properties
                            do
                            {
                                if (token.Type == JTokenType.Property)
                                {
                                    var jProperty = (JProperty)token;

                                    // Names are matched through Strings.Compare. A name not
                                    // handled below is ignored, and a value of any JSON type other
                                    // than the ones tested leaves the field at its default.
                                    if (jProperty.HasValues)
                                    {
                                        if (Strings.Compare(jProperty.Name, "id", false))
                                        {
                                            if (jProperty.Value.Type == JTokenType.Integer)
                                            {
                                                integrationLandscapePosition.Id = (int)jProperty.Value;
                                            }
                                        }
                                        else if (Strings.Compare(jProperty.Name, "type", false))
                                        {
                                            if (jProperty.Value.Type == JTokenType.Integer)
                                            {
                                                // The integer is cast straight to the enum, so a
                                                // number with no named RepositoryTypes member is
                                                // kept as it is.
                                                integrationLandscapePosition.Type = (RepositoryTypes)(int)jProperty.Value;
                                            }
                                        }
                                        else if (Strings.Compare(jProperty.Name, "x", false))
                                        {
                                            if (jProperty.Value.Type == JTokenType.String)
                                            {
                                                // For example "120px" gives 120 and "-15" gives -15;
                                                // a string that does not start with digits, such as
                                                // "auto", leaves Left unchanged.
                                                if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                                {
                                                    integrationLandscapePosition.Left = value;
                                                }
                                            }
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                            {
                                                integrationLandscapePosition.Left = (int)jProperty.Value;
                                            }
                                        }
                                        else if (Strings.Compare(jProperty.Name, "y", false))
                                        {
                                            if (jProperty.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                                {
                                                    integrationLandscapePosition.Top = value;
                                                }
                                            }
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                            {
                                                integrationLandscapePosition.Top = (int)jProperty.Value;
                                            }
                                        }
                                        else if (Strings.Compare(jProperty.Name, "width", false))
                                        {
                                            // The older shape stored sizes under "width" and
                                            // "height", while the current format writes "w" and
                                            // "h", so these two keys are read only by this
                                            // fallback.
                                            if (jProperty.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                                {
                                                    integrationLandscapePosition.Width = value;
                                                }
                                            }
                                            else if (jProperty.Value.Type == JTokenType.Integer)
                                            {
                                                integrationLandscapePosition.Width = (int)jProperty.Value;
                                            }
                                        }
                                        else if (Strings.Compare(jProperty.Name, "height", false))
                                        {
                                            if (jProperty.Value.Type == JTokenType.String)
                                            {
                                                if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                                {
                                                    integrationLandscapePosition.Height = value;
                                                }
                                            }
                                            else if(jProperty.Value.Type == JTokenType.Integer)
                                            {
                                                integrationLandscapePosition.Height = (int)jProperty.Value;
                                            }
                                        }
                                        else if (Strings.Compare(jProperty.Name, "properties", false))
                                        {
                                            if (jProperty.HasValues)
                                            {
                                                // The dictionary is created whenever the key has a
                                                // value, so Properties is non-null from here on even
                                                // if no entry is added.
                                                integrationLandscapePosition.Properties = new Dictionary<string, string>();

                                                // The walk starts at the property's own value token,
                                                // or at its first element when that value is an
                                                // array; every property of each object met becomes a
                                                // dictionary entry with the value cast to string.
                                                JToken propsToken = jProperty.Value.Type == JTokenType.Array ? jProperty.Value.First : jProperty.Value;

                                                while (propsToken != null)
                                                {
                                                    if (propsToken.Type == JTokenType.Object)
                                                    {
                                                        JObject obj = (JObject)propsToken;

                                                        if (obj.HasValues)
                                                        {
                                                            foreach (JProperty prop in obj.Properties())
                                                            {
                                                                integrationLandscapePosition.Properties.Add(prop.Name, (string)prop.Value);
                                                            }
                                                        }
                                                    }

                                                    propsToken = propsToken.Next;

                                                }
                                            }
                                        }
                                    }
                                }

                                // The loop ends after the last property, whose Next is null.
                                token = token.Next;
                            }
                            while (token != null);

                            // Every object entry is added, even one in which no known key matched.
                            integrationLandscapePositions2.Add(integrationLandscapePosition);
                        }
                    }

                    integrationLandscapePositions = integrationLandscapePositions2;

                    return true;
                }
                catch (Exception ex2)
                { }
            }

            // Reached only when both the typed read and the fallback threw, for example when
            // Positions is not valid JSON.
            integrationLandscapePositions = null;

            return false;
        }

        /// <summary>
        /// Strips "px".
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private static bool TryGetIntValueFromString(string strValue, out int result)
        {
            // The pattern is anchored only at the start: an optional minus sign, digits, then an
            // optional "px". So "12px" gives 12, "12.5px" gives 12 and "-3" gives -3, while " 12"
            // with a leading space or "px12" does not match.
            Match m = Regex.Match(strValue, @"^(?<value>-{0,1}\d+)(px){0,1}");

            if (m.Success)
            {
                var numberString = m.Groups["value"].Value;

                // Int32.Parse throws OverflowException for digit runs beyond the int range, such
                // as "99999999999px"; that exception ends the whole fallback parse with a false
                // result.
                result = Int32.Parse(numberString);
                return true;
            }

            // On no match the out value is 100 and false is returned; the callers above assign
            // only on true, so this 100 never reaches a position.
            result = 100;
            return false;
        }



        /// <summary>
        /// Gets item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // Exposes IntegrationLandscapeId through the base-class override, so the result is
            // null whenever that property is null.
            return this.IntegrationLandscapeId;
        }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.IntegrationLandscape;
        }
    }

    /// <summary>
    /// Position in Audit.
    /// </summary>
    public class IntegrationLandscapePosition
    {
        /// <summary>
        /// Id of the configuration object.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Type of configuration object.
        /// </summary>
        [JsonProperty("type")]
        public RepositoryTypes Type { get; set; }

        /// <summary>
        /// Left
        /// </summary>
        [JsonProperty("x")]
        public int Left { get; set; }

        /// <summary>
        /// Top
        /// </summary>
        [JsonProperty("y")]
        public int Top { get; set; }

        /// <summary>
        /// Height of the item.
        /// </summary>
        [JsonProperty("h", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Height { get; set; }

        /// <summary>
        /// Width of the item.
        /// </summary>
        [JsonProperty("w", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Width { get; set; }

        /// <summary>
        /// Item Visual Properties
        /// </summary>
        [JsonProperty("properties", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, string> Properties { get; set; }

    }
}
