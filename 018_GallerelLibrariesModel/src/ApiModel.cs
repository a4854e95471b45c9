using System;

namespace Gallerel.Libraries.Model
{
    /// <summary>
    /// Contains a single api result. 
    /// </summary>
    [Serializable]
    public class ApiModel
    {
		/// <summary>
		/// Empty constructor
		/// </summary>
		public ApiModel()
        {
        }

        /// <summary>
        /// Only result and number of results has a value
        /// </summary>
        /// <param name="result"></param>
        /// <param name="numberOfResults"></param>
        public ApiModel(Object result, int numberOfResults)
        {
            // TotalNumberOfResults and ExecutionTime stay 0 here, the same as an explicit zero.
            Result = result;
            NumberOfResults = numberOfResults;
        }

        /// <summary>
        /// Only result, number of results and execution time has a value
        /// </summary>
        /// <param name="result"></param>
        /// <param name="numberOfResults"></param>
        /// <param name="executionTime"></param>
        public ApiModel(Object result, int numberOfResults, long executionTime)
        {
            // TotalNumberOfResults stays 0, so a reader cannot tell it apart from an empty total.
            Result = result;
            NumberOfResults = numberOfResults;
            ExecutionTime = executionTime;
        }

        /// <summary>
        /// Result, number of results, execution time and total number of results has a value
        /// </summary>
        /// <param name="result"></param>
        /// <param name="numberOfResults"></param>
        /// <param name="executionTime"></param>
        /// <param name="totalNumberOfResults"></param>
        public ApiModel(Object result, int numberOfResults, long executionTime, int totalNumberOfResults)
        {
            // Only this constructor sets TotalNumberOfResults, which can differ from
            // NumberOfResults, the count given for Result.
            Result = result;
            NumberOfResults = numberOfResults;
            ExecutionTime = executionTime;
            TotalNumberOfResults = totalNumberOfResults;
        }

        /// <summary>
        /// The number of results
        /// </summary>
        public int NumberOfResults { get; set; }

        /// <summary>
        /// The total number of results
        /// </summary>
        public int TotalNumberOfResults { get; set; }

        /// <summary>
        /// The execution time to get data
        /// </summary>
        public long ExecutionTime { get; set; }

        /// <summary>
        /// The result, an Object data type
        /// </summary>
        public Object Result { get; set; }
    }
}
