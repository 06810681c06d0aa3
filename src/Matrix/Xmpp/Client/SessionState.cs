namespace Matrix.Xmpp.Client
{
    /// <summary>
    /// How far the login of the current stream has come.
    /// </summary>
    internal class SessionState
    {
        public bool Authenticated { get; set; }

        public bool TlsStarted { get; set; }

        public bool Bound { get; set; }

        public void Reset()
        {
            Authenticated = false;
            TlsStarted = false;
            Bound = false;
        }
    }
}
