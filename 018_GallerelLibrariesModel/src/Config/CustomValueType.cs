namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// MaxPredefinedConstant caps the predefined values. Ids above 99 are left outside this list.
    /// </summary>
    public enum CustomValueType
    {
        /// <summary>
        /// Textfält
        /// </summary>
        Text = 1,
        /// <summary>
        /// Filsparat värde
        /// </summary>
        File = 2,

        /// <summary>
        /// The max predefined constant.
        /// </summary>
        MaxPredefinedConstant = 99 
    }
}
