// A stand-in for the maker's shared library RSG.Base: the status its calls report.
using System;

namespace RSG.Base.Command
{
    /// <summary>
    /// A status with no error string is a success.
    /// </summary>
    public class rageStatus
    {
        private string m_errorString;

        public rageStatus()
        {
        }

        public rageStatus(string errorString)
        {
            m_errorString = errorString;
        }

        public string ErrorString
        {
            get
            {
                return m_errorString;
            }
        }

        public bool Success()
        {
            return (m_errorString == null);
        }
    }
}
