namespace ps3tmapiInterface
{
    /// <summary>
    /// Handler signature for message events.
    /// </summary>
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);

}
