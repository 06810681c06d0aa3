/*
 * Client error element whose constructors chain, each adding a condition and then an optional
 * error type.
 */
namespace Matrix.Xmpp.Client
{
	public partial class Error : Matrix.Xmpp.Base.Error
    {
        public Error() { }

        public Error(Matrix.Xmpp.Base.ErrorCondition condition) : this()
		{
			Condition = condition;
		}

        /// <summary>
        /// Chains to the condition constructor first, so Condition is set before Type.
        /// </summary>
        public Error(Matrix.Xmpp.Base.ErrorCondition condition, Matrix.Xmpp.Base.ErrorType type) : this(condition)
		{
			Type = type;
		}
	}
}
