using System;

namespace Gallerel.Libraries.Model.Transfigures
{
    /// <summary>
    /// Contains before and after data
    /// </summary>
    public class AuditingItem
    {

        /// <summary>
        /// Type names what Before and After hold, since both are untyped.
        /// </summary>
        public string Type { get; set; }
        public object Before { get; set; }
        public object After { get; set; }
    }
}
