using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SmartX.General
{
    /// <summary>
    /// Switches of a command line: /name:value, -name=value or /name. Names are not case sensitive.
    /// </summary>
    public class sxCommandLineArgs
    {
        private readonly Dictionary<string, string> m_Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public sxCommandLineArgs(string[] args)
        {
            foreach (string arg in args)
            {
                Match m = Regex.Match(arg, @"^[/-]([^:=]+)(?:[:=](.*))?$", RegexOptions.Singleline);
                if (m.Success)
                    m_Args[m.Groups[1].Value] = m.Groups[2].Value;
            }
        }

        /// <summary>
        /// The value of the switch, "" when it has none, null when it is absent.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return m_Args.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
