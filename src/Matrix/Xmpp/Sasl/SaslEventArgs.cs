using Matrix.Xmpp.Base;
using Matrix.Xmpp.Sasl.Processor;
using System;
namespace Matrix.Xmpp.Sasl{
	/// <summary>
	/// Each constructor fills only Failure or Exception. The other properties stay null, false or
	/// the enum default until a handler sets them.
	/// </summary>
	public class SaslEventArgs : EventArgs
	{
		private Error error;
		private Failure failure;
		private Exception exception;
		private bool auto;
		private Mechanisms mechanisms;
		private SaslMechanism saslMechanism;
		private SaslProperties saslProperties;
		private SaslProcessor customSaslProcessor;
		public SaslEventArgs()
		{
		}
		public SaslEventArgs(Failure failure)
		{
			this.Failure = failure;
		}
		public SaslEventArgs(Exception ex)
		{
			this.Exception = ex;
		}
		public Error Error
		{
			get
			{
				Error result = this.error;
				return result;
			}
			set
			{
				this.error = value;
			}
		}
		public Failure Failure
		{
			get
			{
				Failure result = this.failure;
				return result;
			}
			set
			{
				this.failure = value;
			}
		}
		public Exception Exception
		{
			get
			{
				Exception result = this.exception;
				return result;
			}
			set
			{
				this.exception = value;
			}
		}
		/// <summary>
		/// Defaults to false because nothing shown sets it.
		/// </summary>
		public bool Auto
		{
			get
			{
				bool result = this.auto;
				return result;
			}
			set
			{
				this.auto = value;
			}
		}
		public Mechanisms Mechanisms
		{
			get
			{
				Mechanisms result = this.mechanisms;
				return result;
			}
			set
			{
				this.mechanisms = value;
			}
		}
		public SaslMechanism SaslMechanism
		{
			get
			{
				SaslMechanism result = this.saslMechanism;
				return result;
			}
			set
			{
				this.saslMechanism = value;
			}
		}
		public SaslProperties SaslProperties
		{
			get
			{
				SaslProperties result = this.saslProperties;
				return result;
			}
			set
			{
				this.saslProperties = value;
			}
		}
		public SaslProcessor CustomSaslProcessor
		{
			get
			{
				SaslProcessor result = this.customSaslProcessor;
				return result;
			}
			set
			{
				this.customSaslProcessor = value;
			}
		}
	}
}
