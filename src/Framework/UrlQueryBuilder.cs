using System;
using System.Text;

namespace Elnerex.Wildcat.RestClient.Framework
{
    /// <summary>
    /// Builds a relative URL from a base path, escaped path segments and escaped query items.
    /// </summary>
    internal class UrlQueryBuilder
    {
        private readonly StringBuilder _path;
        private readonly StringBuilder _query = new StringBuilder();

        public UrlQueryBuilder(string basePath)
        {
            _path = new StringBuilder(basePath);
        }

        public string Url
        {
            get { return _path.ToString() + _query; }
        }

        public UrlQueryBuilder AppendPath(params string[] segments)
        {
            foreach (var segment in segments)
            {
                _path.Append('/').Append(Uri.EscapeDataString(segment));
            }
            return this;
        }

        /// <summary>
        /// An item with a null or empty value is left out unless appendEmptyValue is set, which
        /// sends it as "name=".
        /// </summary>
        public UrlQueryBuilder AppendQueryItem(string name, string value, bool appendEmptyValue = false)
        {
            if (!string.IsNullOrEmpty(value) || appendEmptyValue)
            {
                _query.Append(_query.Length == 0 ? '?' : '&')
                    .Append(Uri.EscapeDataString(name)).Append('=')
                    .Append(Uri.EscapeDataString(value ?? string.Empty));
            }
            return this;
        }

        public static implicit operator string(UrlQueryBuilder builder)
        {
            return builder.Url;
        }
    }
}
