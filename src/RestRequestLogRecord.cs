/*
 * A log record tied to one request that can add a summary of the request and of its error. Once a
 * response exists, the summary uses the message that was actually sent. Request content is logged
 * only before sending, and only when the request allows it.
 */
using System;
using System.Net.Http;
using Elnerex.Wildcat.RestClient.Sellario;

namespace Elnerex.Wildcat.RestClient
{
    class RestRequestLogRecord : LogRecord, IRestRequestLogRecord
    {
        private readonly RestRequest _request;

        public RestRequestLogRecord(RestRequest request, string headerString)
        {
            Initialize(headerString);
            _request = request;
        }

        public IRestRequestLogRecord AppendRequestData()
        {
            // Before a request message is built, the method and URL come from the request itself.
            if (_request.RequestMessage == null)
            {
                Append(_request.GetHashCode() + " " + _request.HttpMethod + " " + _request.Url, false);
            }
            else
            {
                var requestWasntSent = _request.Response == null;
                // Once a response exists, its RequestMessage is the message that went out, so that
                // message is logged.
                var requestMessage = requestWasntSent ? _request.RequestMessage : _request.Response.RequestMessage;
                // Written as "hash method uri" after a space with no comma, for example "Queuing
                // request 4711 GET /task/3".
                Append(_request.GetHashCode() + " " + requestMessage.Method + " " + requestMessage.RequestUri, false);
                if(requestWasntSent && _request.AllowContentLogging)
                {
                    if (requestMessage.Content is StringContent)
                    {
                        // If the content has already been disposed, ObjectDisposedException is
                        // caught and the Content entry is left out.
                        try
                        {
                            var content = requestMessage.Content as StringContent;
                            var readAsStringTask = content.ReadAsStringAsync();
                            readAsStringTask.Wait();
                            Append("Content", readAsStringTask.Result);
                        }
                        catch (ObjectDisposedException) { }
                    }
                }
            }
            return this;
        }

        public IRestRequestLogRecord AppendErrorInfo()
        {
            var restError = _request.RestError;
            if (restError == null)
            {
                return this;
            }
            if (restError.Exception != null)
            {
                // The inner exception is preferred: a WebException gives its status, any other
                // inner exception gives its type, and the outer type is logged only when there is
                // no inner exception.
                var innerException = restError.Exception.InnerException;
                var webException = innerException as System.Net.WebException;
                if (webException != null)
                {
                    Append("Web Exception status", webException.Status);
                }
                else if (innerException != null)
                {
                    Append("Inner Exception type", innerException.GetType());
                }
                else
                {
                    Append("Exception type", restError.Exception.GetType());
                }
                var exception = innerException ?? restError.Exception;
                Append("Error message", exception.Message);
            }
            else
            {
                // Without an exception, the status and REST code are always appended, even when
                // null, while the type and message appear only when they are non-empty.
                Append("HttpStatus", restError.HttpStatusCode);
                Append("WildcatError", restError.RestErrorCode);
                if (!string.IsNullOrEmpty(restError.ErrorType))
                {
                    Append("Error Type", restError.ErrorType);
                }
                if(!string.IsNullOrEmpty(restError.ErrorMessage))
                {
                    Append("Error message", restError.ErrorMessage);
                }
            }
            return this;
        }
    }
}
