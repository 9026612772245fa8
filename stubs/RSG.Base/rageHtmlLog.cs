// A stand-in for the maker's shared library RSG.Base: a log written as an HTML file.
using System;
using System.IO;
using System.Net;

namespace RSG.Base.Logging
{
    /// <summary>
    /// Each event is written to the file at once, since no caller closes the log.
    /// </summary>
    public class rageHtmlLog
    {
        private string m_filename;

        private bool m_updateFileInRealTime = true;

        public rageHtmlLog(string filename, string title)
        {
            m_filename = filename;
            string encodedTitle = WebUtility.HtmlEncode(title);
            File.WriteAllText(m_filename, String.Format("<html><head><title>{0}</title></head><body><h1>{0}</h1>\n", encodedTitle));
        }

        public bool UpdateFileInRealTime
        {
            get
            {
                return m_updateFileInRealTime;
            }
            set
            {
                m_updateFileInRealTime = value;
            }
        }

        public void LogEvent(string text)
        {
            File.AppendAllText(m_filename, String.Format("<p>{0}</p>\n", WebUtility.HtmlEncode(text)));
        }
    }
}
