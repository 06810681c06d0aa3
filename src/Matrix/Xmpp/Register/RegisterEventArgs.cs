namespace Matrix.Xmpp.Register
{
    /// <summary>
    /// The registration query a server sent, for the handler to fill in.
    /// </summary>
    public class RegisterEventArgs : Matrix.EventArgs
    {
        public Register Register { get; set; }
    }
}
