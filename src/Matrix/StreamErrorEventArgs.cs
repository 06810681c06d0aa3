using System;

using Matrix.Xml;

namespace Matrix
{
	/// <summary>
	/// Event args used for error events.
	/// </summary>
	public class StreamErrorEventArgs : EventArgs
	{
		Matrix.Xmpp.Stream.Error error;

		/// <summary>
		/// The error is stored as given, and the public setter lets handlers replace it later.
		/// </summary>
		public StreamErrorEventArgs(Matrix.Xmpp.Stream.Error error)
		{
			this.Error = error;
		}

		/// <summary>
		/// Error
		/// </summary>
		public Matrix.Xmpp.Stream.Error Error
		{
			get { return error; }
			set { error = value; }
		}
	}

}
