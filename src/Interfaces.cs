/*
 * Declares the contracts the REST client uses for logging, for building log records step by step,
 * and for describing why a request failed.
 */
using System;
using System.Net;

namespace Elnerex.Wildcat.RestClient
{
	public interface ILogWriter
	{
		void LogInternalError(string description);

		void LogError(string entry, string description);

		void LogError(string entry);

		void LogInfo(string entry, string description);

		void LogInfo(string entry);

		void LogDebugData(string entry);
	}
	internal interface IRestRequestLogRecord : ILogRecord
	{
		IRestRequestLogRecord AppendRequestData();
		IRestRequestLogRecord AppendErrorInfo();
	}

	public interface ILogRecord
	{
		ILogRecord Initialize(string message);
		/// <summary>
		/// Each Append returns the record, so calls can chain before one final LogInfo,
		/// LogDebugData or LogError.
		/// </summary>
		ILogRecord Append(string name, object value, bool addDelimeter = true);
		ILogRecord Append(string item, bool addDelimeter = true);
		void LogInfo();
		void LogDebugData();
		void LogError();
	}
	public interface IRestRequestError
	{
		/// <summary>
		/// Both codes are nullable, so an error may carry neither an HTTP status nor a REST error
		/// code.
		/// </summary>
		HttpStatusCode? HttpStatusCode { get; }
		int? RestErrorCode { get; }
		Exception Exception { get;  }
		string ErrorMessage { get;  }
		string ErrorType { get; }
	}
}
