/*
 * Event data that carries a single Jid, set by the constructor and replaceable afterward.
 */
namespace Matrix
{
	public class JidEventArgs : EventArgs
	{
		public JidEventArgs(Jid jid)
		{
			this.Jid = jid;
		}

		public Jid Jid
		{
			get
			{
				return this.jid;
			}
			set
			{
				this.jid = value;
			}
		}

		private Jid jid;
	}
}
