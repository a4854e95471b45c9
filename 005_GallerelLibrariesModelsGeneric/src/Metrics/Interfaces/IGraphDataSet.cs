namespace Gallerel.Libraries.Models.Generic.Metrics.Interfaces
{
    public interface IGraphDataSet
    {
        /// <summary>
        /// One label for each data set.
        /// </summary>
        string label { get; set; } // label in legend series e.g. each row
    }
}
