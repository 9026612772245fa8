/*
 * Wraps one text message in event args that fix it at construction and return it unchanged.
 */
namespace ps3tmapiInterface
{
    /// <summary>
    /// Handler signature for message events.
    /// </summary>
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);

    public class MessageEventArgs : System.EventArgs
    {
        private string m_message;

        /// <summary>
        /// A null message is stored as is, and Message then returns null.
        /// </summary>
        public MessageEventArgs(string message)
        {
            m_message = message;
        }

        public string Message
        {
            get
            {
                return m_message;
            }
        }
    }

}
