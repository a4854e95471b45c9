/*
 * Describes the reply to a remote action: an optional view model object, the name of a template to
 * render it with, and a message. The nested CommonTemplate classes are ready-made replies that
 * fill a Template_CommonViewModel with a heading and paragraph and choose the error, information
 * or success template; they leave Message null.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class RemoteActionExecutionResponse
    {
        public RemoteActionExecutionResponse()
        {
        }

        /// <summary>
        /// Sets only Message; ViewModel and Template stay null.
        /// </summary>
        public RemoteActionExecutionResponse(string message)
        {
            Message = message;
        }

        public object? ViewModel { get; set; }
        public string? Template { get; set; }

        public string? Message { get; set; }

        public class CommonTemplateError : RemoteActionExecutionResponse
        {
            public CommonTemplateError(string dataTitle, string dataMessage)
            {
                this.ViewModel = new Template_CommonViewModel()
                {
                    Heading = dataTitle,
                    Paragraph = dataMessage
                };

                // Template names here are literals equal to the TEMPLATE_* constants below rather
                // than references to them, so both places must change together.
                this.Template = "_Common_Error";
            }

            /// <summary>
            /// Like the constructor above, but also attaches a list of particulars to the view
            /// model.
            /// </summary>
            public CommonTemplateError(string dataTitle, string dataMessage, System.Collections.Generic.List<AlertViewModelBase> particulars)
            {
                this.ViewModel = new Template_CommonViewModel()
                {
                    Heading = dataTitle,
                    Paragraph = dataMessage,
                    Particulars = particulars
                };

                this.Template = "_Common_Error";
            }
        }

        public class CommonTemplateInformation : RemoteActionExecutionResponse
        {
            public CommonTemplateInformation(string dataTitle, string dataMessage)
            {
                this.ViewModel = new Template_CommonViewModel()
                {
                    Heading = dataTitle,
                    Paragraph = dataMessage
                };

                this.Template = "_Common_Information";
            }
        }

        public class CommonTemplateSuccess : RemoteActionExecutionResponse
        {
            public CommonTemplateSuccess(string dataTitle, string dataMessage)
            {
                this.ViewModel = new Template_CommonViewModel()
                {
                    Heading = dataTitle,
                    Paragraph = dataMessage
                };

                this.Template = "_Common_Success";
            }
        }

        /// <summary>
        /// Adds only the template name constants; Heading, Paragraph and Particulars come from its
        /// base type.
        /// </summary>
        public class Template_CommonViewModel : AlertViewModel
        {
            [JsonIgnore]
            internal const string TEMPLATE_ERROR = "_Common_Error";
            [JsonIgnore]
            internal const string TEMPLATE_INFORMATION = "_Common_Information";
            [JsonIgnore]
            internal const string TEMPLATE_SUCCESS = "_Common_Success";
        }
    }
}
