using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;

namespace Elnerex.Wildcat.RestClient.Sellario
{
	/// <summary>
	/// Wrapper for the information required for a Sellario request.
	/// </summary>
	public class SellarioRequestData
	{
		private readonly string _url;
		private readonly string _method;
		/// <summary>
		/// Parameters are kept in an ExpandoObject so they serialize as a JSON object keyed by
		/// parameter name; adding a name twice keeps only the last value.
		/// </summary>
		private readonly dynamic _parameters = new ExpandoObject();

		/// <summary>
		/// Create a new request with the given url and method.
		/// </summary>
		/// <param name="url">The url to request from.</param>
		/// <param name="method">The method to use.</param>
		public SellarioRequestData(string url, string method)
		{
			_url = url;
			_method = method;
		}

		/// <summary>
		/// Add a request parameter for this request.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter, must be of a type Sellario understands.</param>
		public void AddRequestParameter(string name, object value)
		{
			((IDictionary<string, object>)_parameters)[name] = value;
		}

		/// <summary>
		/// Add a date parameter for this request.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter, must be of a type Sellario understands.</param>
		public void AddDateTimeParameter(string name, DateTime? value)
		{
			// The slashes are escaped so they stay literal; without the escapes the current
			// culture's date separator would replace them.
			const string dateFormat = "MM\\/dd\\/yyyy";
			// A null date is sent as an empty string rather than omitted, so the key is still
			// present in the request.
			AddRequestParameter(name, value.HasValue ? value.Value.ToString(dateFormat) : string.Empty);
		}

		/// <summary>
		/// Create the content for this request.
		/// </summary>
		public HttpContent PrepareRequestData()
		{
			// The body wraps the call as url, type and params instead of sending the parameters
			// directly.
			dynamic requestData = new ExpandoObject();
			requestData.url = _url;
			requestData.type = _method;
			((IDictionary<string, object>)requestData).Add("params", _parameters);

			// The request is sent as JSON content built from this wrapper.
			return HttpContentUtilities.CreateJsonContent(requestData, true);
		}
	}
}
