namespace Matrix.Xmpp.StreamManagement.Ack
{
    /// <summary>
    /// Tells that the server has handled the stanzas up to a sequence number.
    /// </summary>
    public class AckEventArgs : Matrix.EventArgs
    {
        private int handledSequenceNumber;

        public int GetHandledSequenceNumber()
        {
            return handledSequenceNumber;
        }

        internal void SetHandledSequenceNumber(int number)
        {
            handledSequenceNumber = number;
        }
    }
}
