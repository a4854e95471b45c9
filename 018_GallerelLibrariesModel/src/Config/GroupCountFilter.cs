/*
 * Carries a serializable From and To integer pair used as a group count filter.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable()]
    public class GroupCountFilter
    {
        public int From { get; set; }
        public int To { get; set; }
    }
}
