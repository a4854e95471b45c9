/*
 * Shapes a Data Factory pipeline for a details page. Raw parameter, variable and annotation
 * collections are set on the model, and read-only projections turn them into flat name/type/value
 * rows and plain strings that a template can print. The projections are rebuilt on every read, so
 * they always match the current dictionaries and hold no state of their own. FailedRunsViewModel
 * reuses the same RunViewModel rows for a list of failures, and ParamAndVariableVideModel is the
 * row shape shared by parameters and variables.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.Azure.Models.ViewModels.DataFactory.Pipeline
{
    public class DetailsViewModel : BaseViewModel
    {
        public DetailsViewModel()
        {
            // Runs starts as an empty list so views can enumerate it before any runs are added.
            Runs = new List<RunViewModel>();
        }
        public string Name { get; set; }
        public string Description { get; internal set; }
        public int Concurrency { get; internal set; }
        public Dictionary<string, Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses.ParameterSpecification> Parameters { get; internal set; }
        public Dictionary<string, Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses.VariableSpecification> Variables { get; internal set; }
        public int ActivitesCount { get; internal set; }
        /// <summary>
        /// Builds a fresh list on each read, and a null Parameters gives an empty list. Example:
        /// key "env" with Type "String" and DefaultValue "dev" becomes Name "env", Type "String",
        /// Value "dev". A null specification keeps the name but leaves Type and Value null.
        /// </summary>
        public List<ParamAndVariableVideModel> ViewParameters
        {
            get
            {
                List<ParamAndVariableVideModel> parameters = new List<ParamAndVariableVideModel>();
                if (Parameters != null)
                {
                    foreach (var item in Parameters)
                    {
                        parameters.Add(new ParamAndVariableVideModel() { Name = item.Key, Type = item.Value?.Type, Value = item.Value?.DefaultValue?.ToString() });
                    }
                }

                return parameters;
            }
        }
        /// <summary>
        /// Same projection as ViewParameters, applied to Variables, and also returns an empty list
        /// when Variables is null.
        /// </summary>
        public List<ParamAndVariableVideModel> ViewVariables
        {
            get
            {
                List<ParamAndVariableVideModel> variables = new List<ParamAndVariableVideModel>();
                if (Variables != null)
                {
                    foreach (var item in Variables)
                    {
                        variables.Add(new ParamAndVariableVideModel() { Name = item.Key, Type = item.Value?.Type, Value = item.Value?.DefaultValue?.ToString() });
                    }
                }
                return variables;
            }
        }
        public object[] Annotations { get; set; }
        /// <summary>
        /// Converts each annotation with ToString. Null entries stay in the result as null rather
        /// than being dropped.
        /// </summary>
        public List<string> ViewAnnotations
        {
            get
            {
                if (Annotations != null)
                {
                    return Annotations.Select(i => i?.ToString()).ToList();
                }

                return new List<string>();
            }
        }

        public List<RunViewModel> Runs { get; set; }
        public int? ParametersCount { get; internal set; }
        public dynamic Folder { get; internal set; }
        public bool IsEditMode { get; internal set; }
    }
    public class FailedRunsViewModel : BaseViewModel
    {
        /// <summary>
        /// Unlike DetailsViewModel.Runs, this list has no constructor default and stays null until
        /// assigned.
        /// </summary>
        public List<RunViewModel> Runs { get; internal set; }
        public string LookBackInTimeNote { get; set; }
    }

    public class ParamAndVariableVideModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
