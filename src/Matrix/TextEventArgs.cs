using System;

namespace Matrix
{
	/// <summary>
	/// Event args used for text events.
	/// </summary>
	public class TextEventArgs : EventArgs
	{
		string text;

		/// <summary>
		/// The text is kept as given, null included, and handlers may overwrite it.
		/// </summary>
		public TextEventArgs(string text)
		{
			this.Text = text;
		}

		/// <summary>
		/// Text
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}
	}
}
