/*
 * Defines connection states and the event arguments that carry one to a ConnectStatusEventHandler;
 * the status is set at construction and is read-only afterward.
 */
namespace ps3tmapiInterface
{
    public enum ConnectStatus
    {
        UNAVAILABLE = 4,
        IN_USE = 3,
        NOT_CONNECTED = 2,
        CONNECTING = 1,
        /// <summary>
        /// CONNECTED is zero, so a default ConnectStatus value reads as connected.
        /// </summary>
        CONNECTED = 0
    }

    public delegate void ConnectStatusEventHandler(object sender, ConnectStatusEventArgs e);

    public class ConnectStatusEventArgs : System.EventArgs
    {
        private ConnectStatus m_status;

        public ConnectStatusEventArgs(ConnectStatus status)
        {
            m_status = status;
        }

        public ConnectStatus Status
        {
            get
            {
                return m_status;
            }
        }
    }
}
