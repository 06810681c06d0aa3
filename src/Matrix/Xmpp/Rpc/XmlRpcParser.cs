/*
 * Turns an XML-RPC element tree into a Parameters list of plain .NET values. ParseParams is the
 * only public entry point and chooses between the fault path and the normal parameter path. Both
 * paths reach ParseValue. ParseValue converts one value element by the local name of its first
 * child and recurses through ParseStruct and ParseArray for nested values, so the result can be a
 * tree of Parameters and StructParameter objects.
 */
using Matrix.Util;
using Matrix.Xml;
using System;
using System.Xml.Linq;
namespace Matrix.Xmpp.Rpc{
	public class XmlRpcParser
	{
		/// <summary>
		/// Returns either a list holding one XmlRpcException (fault case) or one entry per
		/// parameter that has a value child; parameters without an RpcValueElement are skipped
		/// rather than added as null.
		/// </summary>
		public static Parameters ParseParams(XmppXElement el)
		{
			Parameters result = new Parameters();
			RpcNameElement fault = el.Element<RpcNameElement>();
			// A present RpcNameElement switches to the fault path, and the RpcStructElement branch
			// is not read at all.
			if (fault != null)
			{
				StructParameter faultStruct = XmlRpcParser.ParseStruct(fault.Element<RpcMemberElement>(true));
				// The fault is added to the result as a value, not thrown, so callers must inspect
				// the returned items; Convert.ToInt16 throws OverflowException if the code does
				// not fit in a short.
				result.Add(new XmlRpcException(Convert.ToInt16(faultStruct[StringLookup.ResolveString(674337892)]), (string)faultStruct[StringLookup.ResolveString(674337812)]));
			}
			else
			{
				RpcStructElement element = el.Element<RpcStructElement>();
				foreach (RpcArrayElement current in element.Elements<RpcArrayElement>())
				{
					RpcValueElement value = current.Element<RpcValueElement>();
					if (value != null)
					{
						result.Add(XmlRpcParser.ParseValue(value));
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Builds a keyed map from each RpcFaultElement child; a member is only added when it has
		/// both an RpcParamElement, whose text becomes the key, and an RpcValueElement.
		/// </summary>
		private static StructParameter ParseStruct(XmppXElement element)
		{
			StructParameter structParameter = new StructParameter();
			foreach (RpcFaultElement current in element.Elements<RpcFaultElement>())
			{
				RpcParamElement name = current.Element<RpcParamElement>();
				if (name != null)
				{
					string text = name.Value;
					RpcValueElement value = current.Element<RpcValueElement>();
					if (value != null)
					{
						structParameter.Add(text, XmlRpcParser.ParseValue(value));
					}
				}
			}
			return structParameter;
		}
		/// <summary>
		/// Returns null for a null element or an unrecognised child name; otherwise the type of the
		/// result follows the first child's local name, and any later children are ignored.
		/// </summary>
		private static object ParseValue(XmppXElement element)
		{
			object result = null;
			if (element != null)
			{
				if (element.HasElements)
				{
					XmppXElement firstXmppXElement = element.FirstXmppXElement;
					string localName = firstXmppXElement.Name.LocalName;
					if (localName == StringLookup.ResolveString(674337850))
					{
						result = firstXmppXElement.Value;
					}
					else
					{
						if (localName == StringLookup.ResolveString(674337845))
						{
							// Yields true only on an exact string match with the looked-up text;
							// any other content gives false rather than an error.
							result = (firstXmppXElement.Value == StringLookup.ResolveString(674318785));
						}
						else
						{
							if (localName == StringLookup.ResolveString(674337831))
							{
								// int.Parse and short.Parse use the current culture and throw
								// FormatException or OverflowException on bad text.
								result = int.Parse(firstXmppXElement.Value);
							}
							else
							{
								if (localName == StringLookup.ResolveString(674338782))
								{
									result = short.Parse(firstXmppXElement.Value);
								}
								else
								{
									if (localName == StringLookup.ResolveString(674338772))
									{
										// A fresh NumberFormatInfo is culture-independent, so only
										// the decimal separator set here changes how the number is
										// read, whatever the thread culture.
										System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo();
										numberFormatInfo.NumberDecimalSeparator = StringLookup.ResolveString(674329825);
										result = double.Parse(firstXmppXElement.Value, numberFormatInfo);
									}
									else
									{
										if (localName == StringLookup.ResolveString(674338759))
										{
											result = Matrix.Util.Time.ParseLocalDateTime(firstXmppXElement.Value);
										}
										else
										{
											if (localName == StringLookup.ResolveString(674338792))
											{
												result = Convert.FromBase64String(firstXmppXElement.Value);
											}
											else
											{
												if (localName == StringLookup.ResolveString(674333329))
												{
													result = XmlRpcParser.ParseStruct(firstXmppXElement);
												}
												else
												{
													if (localName == StringLookup.ResolveString(674333324))
													{
														result = XmlRpcParser.ParseArray(firstXmppXElement);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					// A value with no child element is returned as its raw text, so
					// <value>abc</value> gives the string "abc".
					result = element.Value;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns null when there is no RpcDataElement; otherwise each RpcValueElement child is
		/// converted in document order, and null results are kept as entries.
		/// </summary>
		private static Parameters ParseArray(XmppXElement element)
		{
			RpcDataElement data = element.Element<RpcDataElement>();
			if (data != null)
			{
				Parameters parameters = new Parameters();
				foreach (RpcValueElement current in data.Elements<RpcValueElement>())
				{
					parameters.Add(XmlRpcParser.ParseValue(current));
				}
				return parameters;
			}
			return null;
		}
	}
}
