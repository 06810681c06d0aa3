/*
 * Abstract base for XMPP exceptions that carries a numeric Code and an associated Stanza element.
 * The file-transfer constructors take both the message text and the Code from a single
 * FileTransferErrorCode value.
 */
using Matrix.Xml;

namespace Matrix
{
	/// <summary>
	/// Represents XMPP specific exceptions.
	/// </summary>
	public abstract partial class XmppException : System.Exception
	{
        private int _code;

        protected XmppException() { }

        protected XmppException(XmppXElement el) : this()
        {
            this.Stanza = el;
        }

        /// <summary>
        /// The message comes from the enum's string mapping and Code from its int mapping, so both
        /// describe the same error.
        /// </summary>
        internal XmppException (FileTransferErrorCode code) : base(EnumNameConverter.GetEnumStringValue(code))
        {
            this.Code = EnumNameConverter.GetEnumIntValue(code);
        }

        internal XmppException (FileTransferErrorCode code, System.Exception inner) : base(EnumNameConverter.GetEnumStringValue(code), inner)
        {
            this.Code = EnumNameConverter.GetEnumIntValue(code); 
        }

        public int Code
        {
            get { return this._code; }
            set { this._code = value; }
        }

        private XmppXElement _stanza;
        public XmppXElement Stanza
        {
            get { return this._stanza; }
            set { this._stanza = value; }
        }
	}
}
