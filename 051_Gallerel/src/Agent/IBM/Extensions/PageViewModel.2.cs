/*
 * Holds settable values describing one page, such as its number, display name, item count and tab,
 * with no logic of its own.
 */
using System;

namespace Gallerel.Agent.IBM.Extensions
{
    public class PageViewModel
    {
        public int PageNumber { get; set; }
        public string DisplayName { get; set; }
        public string ActiveClass { get; set; }
        public int NumberOfItems { get; set; }
        public String Tab { get; set; }
    }
}
