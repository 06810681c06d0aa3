/*
 * Compression failure element whose condition is a child tag named by the enum's display name;
 * reading returns the first match in enum order, or UnknownCondition.
 */
using System;
using Matrix.Xml;

namespace Matrix.Xmpp.Compression
{
	public class Failure : XmppXElement
	{	
		public FailureCondition Condition
		{
			get 
			{ 
				foreach(FailureCondition f in Enum.GetValues(typeof(FailureCondition)))
				{
					if (HasTag(EnumNameConverter.GetDisplayName(f)))
						return f;
				}
				return FailureCondition.UnknownCondition;
			}
			set
			{
				if(value != FailureCondition.UnknownCondition)
					SetTag (Uri.FAILURE, EnumNameConverter.GetDisplayName(value), null);
			}
		}
	}
}
