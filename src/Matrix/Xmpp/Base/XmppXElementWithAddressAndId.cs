namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// An element with to and from addresses and an id.
    /// </summary>
    public class XmppXElementWithAddressAndId : XmppXElementWithAddress
    {
        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        /// <summary>
        /// Gives the element the next id of <see cref="Matrix.Id"/>.
        /// </summary>
        public void GenerateId()
        {
            Id = Matrix.Id.GetNextId();
        }
    }
}
