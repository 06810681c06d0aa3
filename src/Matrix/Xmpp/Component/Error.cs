/*
 * Component-namespace error element that reuses the base error behaviour and adds constructors
 * that set the condition and, optionally, the error type.
 */
using System;
using Matrix.Xml;
using Matrix.Xmpp.Base;


namespace Matrix.Xmpp.Component
{
    public partial class Error: Matrix.Xmpp.Base.Error
    {
        public Error() { }

        #region << Constructors >>
        public Error(ErrorCondition condition): this()
        {
            Condition = condition;
        }
       

        public Error(ErrorCondition condition, ErrorType type): this(condition)
        {
            Type = type;            
        }
        #endregion
    }
}
