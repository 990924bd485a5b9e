// Stand-in for PowerShell's System.Management.Automation, a host program that Mono lacks: it runs
// only scripts made of Write-Output '<text>' lines and refuses any other line.
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object m_Value;

        public PSObject(object value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            return m_Value.ToString();
        }
    }

    public class PowerShell : IDisposable
    {
        private string m_Script = "";

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            m_Script += script + Environment.NewLine;
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            foreach (string line in m_Script.Split('\n'))
            {
                if (line.Trim().Length == 0)
                    continue;
                Match m = Regex.Match(line.Trim(), @"^Write-Output\s+'((?:[^']|'')*)'$", RegexOptions.IgnoreCase);
                if (!m.Success)
                    throw new NotSupportedException("This stand-in runs only Write-Output '<text>' lines: " + line.Trim());
                output.Add(new PSObject(m.Groups[1].Value.Replace("''", "'")));
            }
            return output;
        }

        /// <summary>
        /// Does nothing in this stub, whereas the real PowerShell.Dispose releases the runspace it
        /// created.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
