/*
 * Base for Sellario API calls. Every call POSTs to one fixed endpoint, and the actual operation
 * and parameters are carried in RequestData, which subclasses fill. A 404 is parsed like any other
 * error, error bodies are read as JObject, and errors are classified by the ERRORTYPE response
 * header.
 */
namespace Elnerex.Wildcat.RestClient.Sellario
{
    using System;
    using System.Net;
    using System.Net.Http;
    using Elnerex.IO.Log;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public abstract class SellarioRequest<T> : RestRequest<T> where T : class
    {
        /// <summary>
        /// The code reported for token errors, whatever the HTTP status was.
        /// </summary>
        private const int _unauthorizedTokenError = 401;

        protected SellarioRequest(RestRequestCallbacks callbacks) : base(callbacks)
        {
        }

        /// <summary>
        /// The same endpoint serves every Sellario operation; the operation path, such as
        /// "/task/7/follower", travels in RequestData.
        /// </summary>
        internal override string Url
        {
            get { return "/oauth/sellario/api"; }
        }

        internal override HttpMethod HttpMethod
        {
            get { return HttpMethod.Post; }
        }

        protected override bool ParseErrorAsJObject
        {
            get { return true; }
        }

        protected override bool ProcessHttpNotFoundResponse
        {
            get { return true; }
        }

        protected override HttpContent CreateContent()
        {
            // RequestData must be set by the subclass constructor; if it is null, the exception is
            // caught in SendRequestWithContent and becomes RestError.
            return RequestData.PrepareRequestData();
        }

        protected SellarioRequestData RequestData { get; set; }

        /// <summary>
        /// The error type comes from the ERRORTYPE response header. SELLARIO_ERROR also needs a JSON
        /// body with error.code and error.message. Any exception while parsing, a missing header
        /// included, gives code -1 with a fixed message.
        /// </summary>
        protected override RestRequestError GetErrorInfo(object responseData)
        {
            // Stays null when the header names none of the handled types and the status is not
            // 401.
            RestRequestError error = null;
            try
            {
                string errorType = GetErrorType();

                if (errorType == "SELLARIO_ERROR")
                {
                    // A body without an "error" object, or with a non-integer code, throws into
                    // the catch below and gives code -1.
                    JObject errorObj = (responseData as JObject)["error"] as JObject;
                    int errorCode = (int) errorObj["code"];
                    string errorMessage = (string) errorObj["message"];

                    error = new RestRequestError(Response.StatusCode, errorType, errorCode, errorMessage);
                }
                else if (errorType == "SELLARIO_TOKEN_ERROR")
                {
                    // The body is ignored for token errors.
                    error = new RestRequestError(Response.StatusCode, _unauthorizedTokenError);
                }
                else if (errorType == "CONNECT_ERROR")
                {
                    error = new RestRequestError(Response.StatusCode, errorType, -1);
                }
                else if (Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    error = new RestRequestError(Response.StatusCode, errorType, -1);
                }
            }
            catch (Exception)
            {
                error = new RestRequestError(Response.StatusCode, -1, "Failed to parse sellario error code");
            }

            // Also set here, before the base class stores the returned value.
            RestError = error;

            return error;
        }

        /// <summary>
        /// If the header repeats, the first value is used. HttpHeaders.GetValues throws when the
        /// header is absent, which GetErrorInfo's catch turns into code -1.
        /// </summary>
        private string GetErrorType()
        {
            string value = null;
            var headers = Response.Headers;
            var errorHeaders = headers.GetValues("ERRORTYPE");
            if (errorHeaders != null)
            {
                var errorEnumerator = errorHeaders.GetEnumerator();
                if (errorEnumerator.MoveNext())
                {
                    value = errorEnumerator.Current;
                }
            }

            return value;
        }
    }
}
