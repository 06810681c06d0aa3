using Matrix.Xmpp.Jingle;
using Matrix.Xml;

namespace Matrix.Xmpp.Client
{
	/// <summary>
	/// Request stanza that always starts with a generated id and one child Jingle element.
	/// </summary>
	public class JingleIq : Iq
	{
		///<summary>
		/// Jingle Iq constructor.
		///</summary>
		public JingleIq() 
		{
			GenerateId();
			// Create child Jingle tag
			Jingle = new Matrix.Xmpp.Jingle.Jingle();
		}

        /// <summary>
        /// The Jingle part of the Iq package.
        /// </summary>
        public Jingle.Jingle Jingle
        {
            get { return Element<Jingle.Jingle>(); }
            // Replace swaps out any existing Jingle child, so the stanza keeps at most one.
            set { Replace(value); }
        }
    }
}
