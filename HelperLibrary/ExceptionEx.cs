using System;
using System.Text;

namespace HelperLibrary
{
    public static class ExceptionEx
    {
        /// <summary>
        /// Prints the exception and each inner exception in turn: type, message and stack trace.
        /// </summary>
        public static string ToStringRecursive(this Exception ex)
        {
            if (ex == null)
                return string.Empty;

            var str = new StringBuilder();
            int level = 0;
            for (Exception iEx = ex; iEx != null; iEx = iEx.InnerException, level++)
            {
                if (level > 0)
                    str.AppendLine(string.Format("---- Inner Exception ({0}) ----", level));
                str.AppendLine(string.Format("{0}: {1}", iEx.GetType().FullName, iEx.Message));
                if (!string.IsNullOrEmpty(iEx.StackTrace))
                    str.AppendLine(iEx.StackTrace);
            }
            return str.ToString().TrimEnd();
        }
    }
}
