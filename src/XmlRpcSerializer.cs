/*
 * Turns a Parameters list into an XElement tree. ToXElement returns null for a null or empty list
 * and sends a leading XmlRpcException down its own path. Otherwise, it wraps each parameter in an
 * RpcArrayElement under one RpcStructElement. Serialize(object, XElement) adds one RpcValueElement
 * per value, tags scalars by their type, and recurses into Parameters and StructParameter so that
 * nesting is kept.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Matrix.Util;
using Matrix.Xmpp.Rpc;

sealed class XmlRpcSerializer
{
    public static XElement ToXElement(Parameters parameters)
    {
        if (parameters != null && parameters.Count > 0)
        {
            // Only the first item is checked; when it is an exception, any other parameters are
            // left out.
            if (parameters[0] is Matrix.Xmpp.Rpc.XmlRpcException)
            {
                return Serialize(parameters[0] as Matrix.Xmpp.Rpc.XmlRpcException);
            }
            else
            {
                RpcStructElement m = new RpcStructElement();

                foreach (object o in parameters)
                {
                    RpcArrayElement p = new RpcArrayElement();
                    Serialize(o, p);
                    m.Add(p);
                }
                return m;
            }
        }
        return null;
    }

    private static RpcNameElement Serialize(Matrix.Xmpp.Rpc.XmlRpcException xmlRpcException)
    {
        RpcNameElement m = new RpcNameElement();

        StructParameter sp = new StructParameter();
        // The code and message become two members of a StructParameter, so the exception goes
        // through the same path as ordinary struct data.
        sp.Add(StringLookup.ResolveString(674337892), xmlRpcException.Code);
        sp.Add(StringLookup.ResolveString(674337812), xmlRpcException.Message);

        Serialize(sp, m);
        return m;
    }


    private static void Serialize(object obj, XElement element)
    {
        RpcValueElement value = new RpcValueElement();

        // Types are tested in order, and an object matching none of them still adds an empty value
        // element to the parent.
        if (obj is string)
        {
            value.AddTag(StringLookup.ResolveString(674337850), obj as string);
        }
        else if (obj is Int32)
        {
            int i = (int)obj;
            value.AddTag(StringLookup.ResolveString(674337831), i.ToString());
        }
        else if (obj is Int16)
        {
            Int16 i = (Int16)obj;
            value.AddTag(StringLookup.ResolveString(674338782), i.ToString());
        }
        else if (obj is Double)
        {
            // A freshly created NumberFormatInfo with an explicit separator keeps the double's
            // text independent of the current culture.
            System.Globalization.NumberFormatInfo ni = new System.Globalization.NumberFormatInfo();
            ni.NumberDecimalSeparator = StringLookup.ResolveString(674329825);

            double d = (double)obj;
            value.AddTag(StringLookup.ResolveString(674338772), d.ToString(ni));
        }
        else if (obj is Boolean)
        {
            value.AddTag(StringLookup.ResolveString(674337845), ((bool)obj) ? StringLookup.ResolveString(674318785) : StringLookup.ResolveString(674316808));
        }
        else if (obj is DateTime)
        {
            value.AddTag(StringLookup.ResolveString(674338759), Time.FormatLocalDateTime((DateTime)obj));
        }
        else if (obj is byte[])
        {
            byte[] b = (byte[])obj;
            value.AddTag(StringLookup.ResolveString(674338792), Convert.ToBase64String(b, 0, b.Length));
        }
        else if (obj is Parameters)
        {
            // Each list item is serialized into the one RpcDataElement, giving one value element
            // per item.
            RpcBase64Element arr = new RpcBase64Element();
            RpcDataElement data = new RpcDataElement();

            Parameters parameters = obj as Parameters;
            foreach (object p in parameters)
            {
                Serialize(p, data);
            }
            arr.Add(data);
            value.Add(arr);

        }
        else if (obj is StructParameter)
        {
            RpcMemberElement str = new RpcMemberElement();

            StructParameter sp = obj as StructParameter;
            foreach (KeyValuePair<string, object> kp in sp)
            {
                // Each entry becomes an RpcFaultElement holding an RpcParamElement with the key,
                // followed by the value element added by the recursive call.
                RpcFaultElement member = new RpcFaultElement();

                RpcParamElement xe = new RpcParamElement();
                xe.Value = kp.Key;

                member.Add(xe);

                Serialize(kp.Value, member);

                str.Add(member);

            }
            value.Add(str);
        }

        element.Add(value);
    }
}
