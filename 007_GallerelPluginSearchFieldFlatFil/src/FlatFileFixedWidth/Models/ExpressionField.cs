/*
 * Describes one fixed-width extraction: where the value starts, how long it is and which rows it
 * applies to, with null meaning not set.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileFixedWidth.Models
{
    [Serializable]
    public class ExpressionField
    {
        public ExpressionField()
        {
            Rows = new List<ExpressionConfigRowsFromTo>();
            SkipRows = new List<ExpressionConfigRowsFromTo>();
        }

        /// <summary>
        /// Pos takes precedence over EndPos. For example, EndPos 5 on a 20-character line gives a
        /// start of 15, and with neither set the start is 0.
        /// </summary>
        public int? Pos { get; set; }
        public int? EndPos { get; set; }
        public int? Len { get; set; }
        public int? EndLen { get; set; }
        public int? SkipRow { get; set; }
        public int? Row { get; set; }

        public List<ExpressionConfigRowsFromTo> Rows { get; set; }
        public List<ExpressionConfigRowsFromTo> SkipRows { get; set; }
    }

    [Serializable]
    public class ExpressionConfigRowsFromTo
    {
        public int? From { get; set; }
        public int? To { get; set; }
    }
}
