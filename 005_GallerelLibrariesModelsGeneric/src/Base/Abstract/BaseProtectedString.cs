namespace Gallerel.Libraries.Models.Generic.Base.Abstract
{
    using System;

    /// <summary>Base protected string. </summary>
    [Serializable]
    public abstract class BaseProtectedString
    {
        /// <summary>The value.</summary>
        protected string _value;
    }
}
