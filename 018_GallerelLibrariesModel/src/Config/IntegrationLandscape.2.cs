/*
 * Keeps a landscape diagram's resource positions as one JSON string and converts that string both
 * ways. SetPositions writes a position list with Newtonsoft.Json under the keys that
 * IntegrationLandscapePosition declares. TryGetPositions first reads that current shape strictly.
 * If that throws, it walks the JSON by hand to accept an older shape with width and height keys
 * and pixel strings such as "120px", using TryGetIntValueFromString for those strings. Exceptions
 * in either path are swallowed and reported as false. GetItemId and GetConfigItemType supply the
 * identity the base configuration type asks for.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an Integration Landscape (formerly Monitor View) on an Integration.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Model.Config.Interfaces.ConfigActiveDeletedItem" />
    [Serializable()]
    public class IntegrationLandscape : ConfigActiveDeletedItem
    {
        #region Constructor(s)
        public IntegrationLandscape()
        {
            // A newly built landscape is active until a caller sets IsActive otherwise.
            this.IsActive = true;
        }
        #endregion

        /// <summary>
        /// Gets or sets the integration landscape identifier.
        /// </summary>
        /// <value>The integration landscape id.</value>
        public int? IntegrationLandscapeId { get; set; }

        /// <summary>
        /// Gets or sets the displaymode.
        /// </summary>
        /// <value>The displaymode model id.</value>
        public IntegrationLandscapeDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Gets or sets the positions as serialized text. Use SetPositions and TryGetPositions for Conversions.
        /// </summary>
        /// <value>The integration landscape resources and positions.</value>
        public string Positions { get; set; }

        /// <summary>
        /// Gets or sets the integration.
        /// </summary>
        /// <value>The integration.</value>
        public Integration Integration { get; set; }

        /// <summary>
        /// Sets the diagram items.
        /// </summary>
        /// <param name="integrationLandscapePositions">The integration landscape resources.</param>
        public bool SetPositions(List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            try
            {
                // Positions is assigned only after serialization succeeds, so on false the earlier
                // text stays as it was. A null list serializes to the text null, which
                // TryGetPositions later reads back as true with a null list.
                this.Positions = JsonConvert.SerializeObject(integrationLandscapePositions);
                return true;
            }
            catch
            {
                // A serialization exception is reported as false instead of reaching the caller.
                return false;
            }
        }

        /// <summary>
        /// Tries the get diagram items.
        /// </summary>
        /// <param name="integrationLandscapePositions">The resources.</param>
        /// <returns></returns>
        public bool TryGetPositions(out List<IntegrationLandscapePosition> integrationLandscapePositions)
        {
            // New version (Gallerel 2.3)
            try
            {
                // This uses the current keys id/type/x/y/h/w; an unknown key, such as the old
                // "width" or "height", makes it throw. Null Positions makes
                // DeserializeObject throw, and the old-format path below fails too, so the method
                // returns false.
                integrationLandscapePositions = JsonConvert.DeserializeObject<List<IntegrationLandscapePosition>>(this.Positions, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
                return true;
            }
            catch (Exception) { }

            // Old convention
            try
            {
                // The result is built in a separate list so the out parameter receives it only
                // once the whole array has been read. An exception midway ends in null and false
                // below.
                List<IntegrationLandscapePosition> integrationLandscapePositions2 = new List<IntegrationLandscapePosition>();

                // Entries are taken in array order. For example, [5, {"x":"40px"}] fails the
                // strict read; here the 5 is skipped and the object yields one position with Left
                // 40.
                foreach (JToken jToken in JArray.Parse(this.Positions))
                {
                    // Non-object entries and empty objects are skipped rather than added.
                    if (jToken.HasValues && jToken.Type == JTokenType.Object)
                    {
                        IntegrationLandscapePosition integrationLandscapePosition = new IntegrationLandscapePosition();

                        foreach (JProperty jProperty in ((JObject)jToken).Properties())
                        {
                            if (jProperty.HasValues)
                            {
                                // Only the keys id, type, x, y, width, height and properties are
                                // read on this path. Any other key, including the newer h and w,
                                // is ignored.
                                if (Strings.Compare(jProperty.Name, "id", false))
                                {
                                    // id is taken only from an integer token, so a string such as
                                    // "7" leaves Id at 0.
                                    if (jProperty.Value.Type == JTokenType.Integer)
                                    {
                                        integrationLandscapePosition.Id = (int)jProperty.Value;
                                    }
                                }
                                else
                                if (Strings.Compare(jProperty.Name, "type", false))
                                {
                                    if (jProperty.Value.Type == JTokenType.Integer)
                                    {
                                        // The integer is cast to RepositoryTypes without a range
                                        // check, so an undefined number is kept as it is.
                                        integrationLandscapePosition.Type = (RepositoryTypes)(int)jProperty.Value;
                                    }
                                }
                                else
                                if (Strings.Compare(jProperty.Name, "x", false))
                                {
                                    // x and y accept either an integer or a string with an
                                    // optional px suffix. Other token types, such as 12.5, leave
                                    // the coordinate at 0.
                                    if (jProperty.Value.Type == JTokenType.String)
                                    {
                                        // For "120px" the helper yields 120. For "auto" it fails,
                                        // and Left keeps its previous value.
                                        if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                        {
                                            integrationLandscapePosition.Left = value;
                                        }
                                    }
                                    else
                                    if (jProperty.Value.Type == JTokenType.Integer)
                                    {
                                        integrationLandscapePosition.Left = (int)jProperty.Value;
                                    }
                                }
                                else
                                if (Strings.Compare(jProperty.Name, "y", false))
                                {
                                    if (jProperty.Value.Type == JTokenType.String)
                                    {
                                        if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                        {
                                            integrationLandscapePosition.Top = value;
                                        }
                                    }
                                    else
                                    if (jProperty.Value.Type == JTokenType.Integer)
                                    {
                                        integrationLandscapePosition.Top = (int)jProperty.Value;
                                    }
                                }
                                else
                                if (Strings.Compare(jProperty.Name, "width", false))
                                {
                                    // The old width and height keys follow the same
                                    // string-or-integer rules as x and y, and fill Width and
                                    // Height.
                                    if (jProperty.Value.Type == JTokenType.String)
                                    {
                                        if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                        {
                                            integrationLandscapePosition.Width = value;
                                        }
                                    }
                                    else
                                    if (jProperty.Value.Type == JTokenType.Integer)
                                    {
                                        integrationLandscapePosition.Width = (int)jProperty.Value;
                                    }
                                }
                                else
                                if (Strings.Compare(jProperty.Name, "height", false))
                                {
                                    if (jProperty.Value.Type == JTokenType.String)
                                    {
                                        if (TryGetIntValueFromString((string)jProperty.Value, out int value))
                                        {
                                            integrationLandscapePosition.Height = value;
                                        }
                                    }
                                    else
                                    if (jProperty.Value.Type == JTokenType.Integer)
                                    {
                                        integrationLandscapePosition.Height = (int)jProperty.Value;
                                    }
                                }
                                else
                                if (Strings.Compare(jProperty.Name, "properties", false))
                                {
                                    // Object that contains properties
                                    if (jProperty.HasValues)
                                    {
                                        // The dictionary is created even if no child object
                                        // follows, so "properties": [] gives an empty dictionary
                                        // rather than null.
                                        integrationLandscapePosition.Properties = [];

                                        // An array value is walked as its child objects. Otherwise
                                        // the property itself is walked; its only child is its
                                        // value, so a single object such as
                                        // {"resource_show_url":"true"} is read directly.
                                        foreach (JObject jObject in (jProperty.Value.Type == JTokenType.Array ? jProperty.Value : jProperty).Children<JObject>())
                                        {
                                            if (jObject.HasValues)
                                            {
                                                // Every key of each object is kept.
                                                foreach (JProperty childProperty in jObject.Properties())
                                                {
                                                    // Dictionary.Add throws on a key seen twice, as in
                                                    // [{"a":"1"},{"a":"2"}], and a nested object or
                                                    // array value cannot be cast to string. Either
                                                    // exception makes the whole method return false.
                                                    integrationLandscapePosition.Properties.Add(childProperty.Name, (string)childProperty.Value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The position is added even when none of its keys were recognised, which
                        // gives a position with all default values.
                        integrationLandscapePositions2.Add(integrationLandscapePosition);
                    }
                }                

                integrationLandscapePositions = integrationLandscapePositions2;
                // True here can mean an empty list, when no entry was a non-empty object.
                return true;
            }
            catch (Exception) { }

            // Reached only when both the strict read and the manual walk threw.
            integrationLandscapePositions = null;
            return false;           
        }

        private static bool TryGetIntValueFromString(string strValue, out int result)
        {
            // The pattern reads an optional leading minus and digits, then an optional px. It has
            // no end anchor, so "12.7" gives 12 and "-5px wide" gives -5, while " 10" with a
            // leading space, or "+3", fails.
            Match match = Regex.Match(strValue, @"^(?<value>-{0,1}\d+)(px){0,1}");

            if (match.Success)
            {
                // The digits are parsed as int, so a string like "99999999999" throws
                // OverflowException here. That exception escapes to the catch in TryGetPositions,
                // which then returns false.
                result = Int32.Parse(match.Groups["value"].Value);

                return true;
            }

            // The 100 set on failure never reaches a position, since each caller assigns only when
            // the method returns true.
            result = 100;

            return false;
        }

        public override int? GetItemId()
        {
            // Null for a landscape that has no id yet.
            return this.IntegrationLandscapeId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.IntegrationLandscape;
        }
    }
}
