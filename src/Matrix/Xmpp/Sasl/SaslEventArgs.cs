/*
 * Event data passed to SASL event handlers. It can report an outcome (Error, Failure or
 * Exception), and it can carry choices back to the library: the offered Mechanisms, a chosen
 * SaslMechanism, mechanism-specific SaslProperties or a CustomSaslProcessor. Each constructor
 * fills at most one outcome field, and all other fields keep their defaults until set.
 */
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Sasl.Processor;
using System;
namespace Matrix.Xmpp.Sasl{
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
		/// <summary>
		/// Only Failure is set; Auto stays false and the mechanism fields stay at their defaults.
		/// </summary>
		public SaslEventArgs(Failure failure)
		{
			this.Failure = failure;
		}
		/// <summary>
		/// Only Exception is set, for errors raised outside the SASL exchange itself.
		/// </summary>
		public SaslEventArgs(Exception ex)
		{
			this.Exception = ex;
		}
		public Error Error
		{
			get
			{
				return this.error;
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
				return this.failure;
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
				return this.exception;
			}
			set
			{
				this.exception = value;
			}
		}
		/// <summary>
		/// True lets the library pick the mechanism from Mechanisms; false uses SaslMechanism.
		/// </summary>
		public bool Auto
		{
			get
			{
				return this.auto;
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
				return this.mechanisms;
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
				return this.saslMechanism;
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
				return this.saslProperties;
			}
			set
			{
				this.saslProperties = value;
			}
		}
		/// <summary>
		/// A processor supplied here runs the exchange in place of one the library chooses.
		/// </summary>
		public SaslProcessor CustomSaslProcessor
		{
			get
			{
				return this.customSaslProcessor;
			}
			set
			{
				this.customSaslProcessor = value;
			}
		}
	}
}
