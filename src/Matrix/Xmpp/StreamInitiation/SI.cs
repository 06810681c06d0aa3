using Matrix.Xml;

namespace Matrix.Xmpp.StreamInitiation
{
    /// <summary>
    /// A stream initiation offer or answer (XEP-0095): its session id, its profile, the profile's
    /// file and the feature negotiation form that picks the stream method.
    /// </summary>
    public class SI : XmppXElement
    {
        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        public string Profile
        {
            get { return GetAttribute("profile"); }
            set { SetAttribute("profile", value); }
        }

        public Profile.FileTansfer.File File
        {
            get { return Element<Profile.FileTansfer.File>(); }
            set { Replace(value); }
        }

        public FeatureNegotiation.Feature Feature
        {
            get { return Element<FeatureNegotiation.Feature>(); }
            set { Replace(value); }
        }
    }
}
