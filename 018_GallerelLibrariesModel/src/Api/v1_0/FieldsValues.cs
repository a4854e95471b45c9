using Gallerel.Libraries.Model.Config;
using System;

namespace Gallerel.Libraries.Model.Api.v1_0
{
    /// <summary>
    /// Class to hold search fields and coresponding search values.
    /// </summary>
    [Serializable]
    public class FieldsValues
    {        
        /// <summary>
        /// Untyped so fields and values of any shape serialize as they come.
        /// </summary>
        public object Fields { get; set; }
        
        public object Values { get; set; }
         
    }
}
