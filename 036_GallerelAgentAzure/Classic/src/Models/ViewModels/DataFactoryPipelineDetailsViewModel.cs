/*
 * Shapes a Data Factory pipeline and its runs for display. The raw Parameters, Variables and
 * Annotations are set from outside, and the View properties turn them on each read into fresh
 * lists of name, type and text value rows or strings, returning an empty list rather than null
 * when the source is missing.
 */
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class DataFactoryPipelineDetailsViewModel : BaseViewModel
    {

        public DataFactoryPipelineDetailsViewModel()
        {
            // Runs starts empty so views can iterate it without a null check.
            this.Runs = new List<PipelineRunsViewModel>();
        }

        public string PipelineName { get; set; }
        public String Description { get; internal set; }
        public int Concurrency { get; internal set; }

        /// <summary>
        /// Keyed by parameter name; the key becomes Name in ViewParameters.
        /// </summary>
        public Dictionary<string, ParameterSpecification> Parameters { get; internal set; }

        public Dictionary<string, VariableSpecification> Variables { get; internal set; }

        public int ActivitesCount { get; internal set; }

        public String DataFactoryProvisioningState { get; internal set; }

        /// <summary>
        /// Built anew on every get, so adding to the returned list does not change Parameters.
        /// </summary>
        public List<ViewPipelinParamAndVariable> ViewParameters
        {
            get
            {
                var viewParams = new List<ViewPipelinParamAndVariable>();
                if (Parameters != null)
                {
                    foreach (var parameter in Parameters)
                    {
                        // A null specification yields null Type and Value; a default of 5 becomes
                        // the string "5".
                        viewParams.Add(
                        new ViewPipelinParamAndVariable()
                        {
                        Name = parameter.Key,
                        Type = parameter.Value?.Type,
                        Value = parameter.Value?.DefaultValue?.ToString()
                        });
                    }
                }
              
                return viewParams;

            }

        }

        /// <summary>
        /// Same mapping as ViewParameters, applied to Variables.
        /// </summary>
        public List<ViewPipelinParamAndVariable> ViewVariables
        {
            get
            {
                var viewParams = new List<ViewPipelinParamAndVariable>();
                if (Variables != null)
                {
                    foreach (var variable in Variables)
                    {
                        viewParams.Add(
                        new ViewPipelinParamAndVariable()
                        {
                            Name = variable.Key,
                            Type = variable.Value?.Type,
                            Value = variable.Value?.DefaultValue?.ToString()
                        });
                    }
                }

                return viewParams;
            }
        }

        public object[] Annotations { get; set; }

        public List<string> ViewAnnotations
        {
            get
            {
                // Null annotations stay null in the list instead of being dropped.
                if (Annotations != null)
                    return Annotations.Select(i => i?.ToString()).ToList();

                return new List<string>();
            }
        }

        public List<Object> LookBackIntervals { get; set; }

        public List<PipelineRunsViewModel> Runs { get; set; }

        public string DataFactoryName { get; set; }
        public string Location { get; set; }
        public string ProvisioningState { get; set; }
        public List<APITag> Tags { get; set; }
    }

    /// <summary>
    /// One row for a parameter or variable, with its default value already turned into text.
    /// </summary>
    public class ViewPipelinParamAndVariable
    {
        public string Name { get; set; }
        public string Type { get; set; }

        public string Value { get; set; }
    }
}
