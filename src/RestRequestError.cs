/*
 * Holds the data of one failed request: an exception, an HTTP status, a REST error code, a message
 * and an error type. Each field stays null unless the chosen constructor sets it. The copy
 * constructor takes all five values from any IRestRequestError.
 */
using System;
using System.Net;

namespace Elnerex.Wildcat.RestClient
{
    //IMP The RestError class is solely intended to encapsulate the 
    //data for an error received from a request.
    public class RestRequestError : IRestRequestError
    {
        private readonly HttpStatusCode? _httpStatusCode;
        private readonly int? _restErrorCode;
        private readonly Exception _exception;
        private readonly string _errorMessage;
        private readonly string _errorType;

        /// <summary>
        /// For failures that carry only an exception, such as a send that threw; every other field
        /// stays null.
        /// </summary>
        public RestRequestError(Exception exception)
        {
            _exception = exception;
        }

        public RestRequestError(IRestRequestError error)
        {
            _httpStatusCode = error.HttpStatusCode;
            _exception = error.Exception;
            _restErrorCode = error.RestErrorCode;
            _errorMessage = error.ErrorMessage;
            _errorType = error.ErrorType;
        }

        public RestRequestError(HttpStatusCode? statusCode, Exception exception)
        {
            _exception = exception;
            _httpStatusCode = statusCode;
        }

        /// <summary>
        /// The REST code is stored as given, so an error built this way always has a non-null
        /// RestErrorCode, even when the code is 0.
        /// </summary>
        public RestRequestError(HttpStatusCode? httpStatusCode, int restErrorCode)
        {
            _httpStatusCode = httpStatusCode;
            _restErrorCode = restErrorCode;
        }

        public RestRequestError(HttpStatusCode? httpStatusCode, string errorType, int restErrorCode)
        {
            _httpStatusCode = httpStatusCode;
            _restErrorCode = restErrorCode;
            _errorType = errorType;
        }

        /// <summary>
        /// Chains to the status-and-code constructor and then adds the message.
        /// </summary>
        public RestRequestError(HttpStatusCode? httpStatusCode, int restErrorCode, string errorMessage)
            : this(httpStatusCode, restErrorCode)
        {
            _errorMessage = errorMessage;
        }

        public RestRequestError(HttpStatusCode? httpStatusCode, string errorType, int restErrorCode, string errorMessage)
            : this(httpStatusCode, restErrorCode)
        {
            _errorMessage = errorMessage;
            _errorType = errorType;
        }

        public HttpStatusCode? HttpStatusCode { get { return _httpStatusCode; } }

        public int? RestErrorCode { get { return _restErrorCode; } }

        public Exception Exception { get { return _exception; } }

        public string ErrorMessage { get { return _errorMessage; } }

        public string ErrorType { get { return _errorType; } }
    }
}
