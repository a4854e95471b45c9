using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;

namespace Gallerel.Libraries.Contracts.Formatters
{
    /// <summary>
    /// Web HTTP behaviour that writes replies and reads request bodies with Newtonsoft.Json. GET
    /// parameters still come from the query string. Needs NewtonsoftJsonContentTypeMapper on the
    /// binding.
    /// </summary>
    public class NewtonsoftJsonBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription,
            ServiceEndpoint endpoint)
        {
            // Operations without a body (GET, or no parameters) keep the query string formatter.
            if (operationDescription.Behaviors.Find<WebGetAttribute>() != null || operationDescription.Messages[0].Body.Parts.Count == 0)
            {
                return base.GetRequestDispatchFormatter(operationDescription, endpoint);
            }

            return new NewtonsoftJsonDispatchFormatter(operationDescription, base.GetReplyDispatchFormatter(operationDescription, endpoint), endpoint.Address.Uri);
        }

        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription,
            ServiceEndpoint endpoint)
        {
            if (operationDescription.Messages.Count == 1 || operationDescription.Messages[1].Body.ReturnValue.Type == typeof(void))
            {
                return base.GetReplyDispatchFormatter(operationDescription, endpoint);
            }

            return new NewtonsoftJsonDispatchFormatter(operationDescription, base.GetReplyDispatchFormatter(operationDescription, endpoint), null);
        }

        /// <summary>
        /// A body the formatter cannot read is answered with the reply the formatter made for it;
        /// Mono writes any other fault with an empty namespace, which ends the host.
        /// </summary>
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            base.AddServerErrorHandlers(endpoint, endpointDispatcher);
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new BadRequestErrorHandler());
        }

        private class BadRequestErrorHandler : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                return false;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                if (error is NewtonsoftJsonDispatchFormatter.BadRequestException badRequest)
                {
                    fault = badRequest.Reply;
                }
            }
        }

        /// <summary>
        /// On Mono only the binding is checked: Mono's check of each operation refuses a bare body
        /// with several parts, which the formatter below reads from one Json object (.NET Framework
        /// makes that check in the formatters this class replaces).
        /// </summary>
        public override void Validate(ServiceEndpoint endpoint)
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                ValidateBinding(endpoint);
                return;
            }

            base.Validate(endpoint);
        }
    }

    internal class NewtonsoftJsonDispatchFormatter : IDispatchMessageFormatter
    {
        internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        private readonly OperationDescription _operation;
        private readonly IDispatchMessageFormatter _webReplyFormatter;
        private readonly Uri _endpointUri;

        public NewtonsoftJsonDispatchFormatter(OperationDescription operation, IDispatchMessageFormatter webReplyFormatter, Uri endpointUri)
        {
            _operation = operation;
            _webReplyFormatter = webReplyFormatter;
            _endpointUri = endpointUri;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            byte[] rawBody;
            var invoke = _operation.Behaviors.Find<WebInvokeAttribute>();
            if (IsMono)
            {
                // Mono's own request formatter is what matches the URI template, and it hands the
                // body over as the Stream of its raw message.
                WebOperationContext.Current.IncomingRequest.UriTemplateMatch =
                    new UriTemplate(invoke?.UriTemplate ?? _operation.Name).Match(_endpointUri, message.Headers.To);
                using (var memoryStream = new MemoryStream())
                {
                    ((Stream)message.GetType().GetProperty("Stream").GetValue(message)).CopyTo(memoryStream);
                    rawBody = memoryStream.ToArray();
                }
            }
            else
            {
                var bodyReader = message.GetReaderAtBodyContents();
                bodyReader.ReadStartElement("Binary");
                rawBody = bodyReader.ReadContentAsBase64();
            }

            var json = Encoding.UTF8.GetString(rawBody);
            var parts = _operation.Messages[0].Body.Parts;
            var style = invoke?.BodyStyle;

            // A bare body is the one parameter itself; a wrapped body is an object holding each
            // parameter by name.
            try
            {
                if (parts.Count == 1 && style != WebMessageBodyStyle.Wrapped && style != WebMessageBodyStyle.WrappedRequest)
                {
                    parameters[0] = JsonConvert.DeserializeObject(json, parts[0].Type);
                    return;
                }

                // A name the body does not hold is taken from the address, as WCF's URI template
                // formatter hands it over.
                var body = JObject.Parse(json);
                var bound = WebOperationContext.Current.IncomingRequest.UriTemplateMatch?.BoundVariables;
                foreach (var part in parts)
                {
                    var value = body[part.Name] ?? (bound?[part.Name] is string text ? new JValue(text) : null);
                    parameters[part.Index] = value?.ToObject(part.Type);
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is FormatException || ex is OverflowException)
            {
                // A body that is not Json, or a field that ToObject cannot convert to its parameter
                // (an object for a string, text or too large a number for an int), is answered 400
                // with the error collection the services answer a bad request with.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                var error = new ApiCollection { Collection = new Collection { Error = new Error { Code = "400", Title = "Bad Request", Message = ex.Message } } };
                throw new BadRequestException(SerializeReply(message.Version, parameters, error), ex);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // A null result (304, 401 without a body) goes out with an empty body.
            var body = result == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json";
            if (IsMono)
            {
                // Mono's web encoder writes a raw body only from the message its own formatter
                // makes for a Stream result.
                return _webReplyFormatter.SerializeReply(messageVersion, parameters, new MemoryStream(body));
            }

            var reply = Message.CreateMessage(messageVersion, _operation.Messages[1].Action, new RawBodyWriter(body));
            reply.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Raw));
            return reply;
        }

        internal class BadRequestException : Exception
        {
            public BadRequestException(Message reply, Exception innerException) : base(innerException.Message, innerException)
            {
                Reply = reply;
            }

            public Message Reply { get; }
        }

        private class RawBodyWriter : BodyWriter
        {
            private readonly byte[] _content;

            public RawBodyWriter(byte[] content) : base(true)
            {
                _content = content;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement("Binary");
                writer.WriteBase64(_content, 0, _content.Length);
                writer.WriteEndElement();
            }
        }
    }
}
