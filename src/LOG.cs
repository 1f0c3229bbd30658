using System;
using System.IO;

namespace FT8XXXOnOffTester
{
    /// <summary>
    /// Appends error text to Log\ErrInfo.log under the application folder.
    /// </summary>
    public static class LOG
    {
        /// <summary>
        /// Writes one entry. It is called from catch blocks, so a failed write is swallowed.
        /// </summary>
        public static void Write(string text)
        {
            try
            {
                string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "ErrInfo.log");
                using (StreamWriter sw = new StreamWriter(logFile, true))
                {
                    sw.Write($"Time:\t{System.DateTime.Now.ToString()}\n{text}\n");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
