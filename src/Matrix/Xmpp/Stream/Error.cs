/*
 * Stores a stream error's condition as a child tag, named by the condition's Name attribute
 * through EnumNameConverter. Setting Condition calls SetTag with that name. Reading it scans every
 * ErrorCondition in the order EnumParser.GetValues gives them and returns the first whose tag is
 * present.
 */
using Matrix.Attributes;
using Matrix.Xml;

namespace Matrix.Xmpp.Stream
{
    /// <summary>
    /// A stream error; its condition is a child tag.
    /// </summary>
    public class Error : XmppXElement
    {
        public Error()
        {
        }

        public Error(ErrorCondition condition)
        {
            Condition = condition;
        }

        public ErrorCondition Condition
        {
            get
            {
                foreach (ErrorCondition condition in EnumParser.GetValues<ErrorCondition>())
                    if (HasTag(EnumNameConverter.GetDisplayName(condition)))
                        return condition;
                // Reached when no condition's tag is present, for example on an empty error
                // element; an explicit undefined-condition tag reads the same way.
                return ErrorCondition.UndefinedCondition;
            }
            set { SetTag(EnumNameConverter.GetDisplayName(value)); }
        }
    }

    public enum ErrorCondition
    {
        [Name("bad-format")]
        BadFormat,
        [Name("conflict")]
        Conflict,
        [Name("host-unknown")]
        HostUnknown,
        [Name("invalid-namespace")]
        InvalidNamespace,
        [Name("not-authorized")]
        NotAuthorized,
        [Name("policy-violation")]
        PolicyViolation,
        [Name("see-other-host")]
        SeeOtherHost,
        [Name("undefined-condition")]
        UndefinedCondition
    }
}
