using System;
using System.IO;

namespace KSecure
{
    /// <summary>
    /// Writes the communication layer's log: one line per message, holding the time, the level's
    /// name and the message, appended to the file given at construction.
    /// </summary>
    public class KEventLogger
    {
        public const int INFORMATION = 0;
        public const int ERROR = 1;

        private string m_strLogPath = "";

        public KEventLogger(string strLogPath)
        {
            m_strLogPath = strLogPath;
        }

        /// <summary>
        /// Appends one line for the message at the given level.
        /// </summary>
        public void fnLog(string strMessage, int nLevel)
        {
            string strLevel = (nLevel == ERROR) ? "ERROR" : "INFORMATION";
            File.AppendAllText(m_strLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + strLevel + " " + strMessage + Environment.NewLine);
        }
    }
}
