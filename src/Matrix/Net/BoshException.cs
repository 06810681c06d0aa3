#region Using Directives

using System;

#endregion


namespace Matrix.Net
{
	public partial class BoshException : Exception
	{
		private bool m_CanRecover;

		/// <summary>
		/// Initializes a new instance of the <see cref="BoshException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public BoshException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BoshException"/> class.
		/// </summary>
		/// <param name="ex">The inner exception; its message becomes the message.</param>
		public BoshException(Exception ex)
			: base(ex == null ? null : ex.Message, ex)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BoshException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="canRecover">if set to <c>true</c> [can recover].</param>
		public BoshException(string message, bool canRecover)
			: this(message)
		{
			// Chains to the message-only constructor first, then records whether the session may
			// be retried.
			CanRecover = canRecover;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BoshException"/> class.
		/// </summary>
		/// <param name="ex">The inner exception.</param>
		/// <param name="canRecover">if set to <c>true</c> [can recover].</param>
		public BoshException(Exception ex, bool canRecover)
			: this(ex)
		{
			// The inner exception is kept through the chained constructor; recoverability is set
			// afterwards.
			CanRecover = canRecover;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance can recover.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance can recover; otherwise, <c>false</c>.
		/// </value>
		public bool CanRecover
		{
			// Defaults to false, so an exception built without the flag is treated as
			// unrecoverable.
			get { return this.m_CanRecover; }
			set { this.m_CanRecover = value; }
		}
	}
}
