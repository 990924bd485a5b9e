using System;
using System.Text;

namespace SmartX.General
{
    public static class sxDebug
    {
        /// <summary>
        /// Type and message of the exception and of each inner one, one a line.
        /// </summary>
        public static string GetRecursiveException(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
            return sb.ToString().TrimEnd();
        }
    }
}
