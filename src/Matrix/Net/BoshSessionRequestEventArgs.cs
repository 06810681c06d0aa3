#region Using Directives

using System;

#endregion

namespace Matrix.Net
{
	public class BoshSessionRequestEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BoshSessionRequestEventArgs"/> class.
		/// </summary>
		public BoshSessionRequestEventArgs()
		{
			// Requests default to secure; callers must clear this explicitly to use an insecure
			// session.
			this.Secure = true;
		}

		/// <summary>
		/// Gets or sets the wait.
		/// </summary>
		/// <value>The wait.</value>
		public int Wait { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="BoshSessionRequestEventArgs"/> is secure.
		/// </summary>
		/// <value><c>true</c> if secure; otherwise, <c>false</c>.</value>
		public bool Secure { get; set; }
	}

}
