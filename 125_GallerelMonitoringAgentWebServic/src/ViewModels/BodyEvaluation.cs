/*
 * Copies a body check into a display form that adds the enum member names, its position in the
 * list and whether it is the last one.
 */
using System;
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServices.ViewModels
{
    public class BodyEvaluation : Models.BodyEvaluation
    {
        /// <summary>
        /// Copies each field by hand, so a field added to the model has to be copied here too.
        /// </summary>
        public BodyEvaluation(Models.BodyEvaluation bodyEvaluation)
        {
            ExpectedResult = bodyEvaluation.ExpectedResult;
            ExpectNoMatch = bodyEvaluation.ExpectNoMatch;
            Expression = bodyEvaluation.Expression;
            ExpressionType = bodyEvaluation.ExpressionType;
            LogicalOperator = bodyEvaluation.LogicalOperator;
        }

        public string ExpressionTypeName => Enum.GetName(typeof(ExpressionType), ExpressionType);
        public string LogicalOperatorName => Enum.GetName(typeof(LogicalOperator), LogicalOperator);

        /// <summary>
        /// IsLast and Index are set by the web service view model as it builds its list, not by
        /// this constructor.
        /// </summary>
        public bool IsLast { get; internal set; }

        public int Index { get; internal set; }
    }
}
