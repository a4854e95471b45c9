/*
 * Builds every combination of string pieces by appending each new piece, or each of several
 * alternatives, to all values gathered so far, then passes each result to an ExtractedValues
 * through AddIfNotEmpty.
 */
using Gallerel.Plugin.SearchField.Formula.Extractor;
using System.Collections.Generic;

namespace Gallerel.Plugin.SearchField.Formula.Models
{
    public class ConcatResult
    {
        public List<string> Values { get; set; }

        public void Concat(string str )
        {
            // A null or empty list has nothing to extend, so str becomes the first value.
            if (this.Values == null)
            {
                this.Values = new List<string>() { str };
            }
            else if (this.Values.Count == 0)
            {
                this.Values.Add(str);
            }
            else
            {
                // Each existing value gets str appended: ["a","b"] with "x" becomes ["ax","bx"].
                var newValues = new List<string>();

                foreach(var v in this.Values)
                {
                    newValues.Add(v + str);
                }

                this.Values = newValues;
            }
        } 

        internal void ConcatForAll(List<string> eachValue)
        {
            if (this.Values == null)
            {
                this.Values = new List<string>();
                this.Values.AddRange(eachValue);
            }
            else if (this.Values.Count == 0)
            {
                this.Values.AddRange(eachValue);
            }
            else
            {
                // Cross product: ["a","b"] with ["1","2"] becomes ["a1","a2","b1","b2"], and an
                // empty eachValue leaves an empty list.
                var newValues = new List<string>();
                foreach(var s in this.Values)
                {
                    foreach(var each in eachValue)
                    {
                        newValues.Add(s + each);
                    }
                }
                this.Values = newValues;
            }
        }

        public ExtractedValues GetExtractedValues()
        {
            var result = new ExtractedValues();

            // Null Values yields an ExtractedValues with nothing added.
            if (this.Values != null)
            {
                foreach(var v in this.Values)
                {
                    result.AddIfNotEmpty(v);
                }
            }

            return result;
        }
    }
}
