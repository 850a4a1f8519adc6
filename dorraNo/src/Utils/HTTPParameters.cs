using System;
using System.Collections.Generic;

namespace dorraNo.Utils
{
    /// <summary>
    /// The parameters of an HTTP query string ("a=1&amp;b=two"), found by name whatever their case.
    /// </summary>
    public class HTTPParameters
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HTTPParameters(string query)
        {
            foreach (string pair in query.TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                string name = Uri.UnescapeDataString((separator < 0 ? pair : pair.Substring(0, separator)).Replace('+', ' '));
                string value = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(separator + 1).Replace('+', ' '));
                if (!values.ContainsKey(name))
                {
                    values.Add(name, value);
                }
            }
        }

        public bool Exists(string name)
        {
            return values.ContainsKey(name);
        }

        /// <summary>
        /// The value of the parameter, or null when it is not given.
        /// </summary>
        public string Value(string name)
        {
            return Value(name, null);
        }

        public string Value(string name, string defaultValue)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}
