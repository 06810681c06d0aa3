using System;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

using Matrix;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Disco;
using Matrix.Xmpp.XData;
using Matrix.Util;
using Matrix.Crypt.Hash;


namespace Matrix.Xmpp.Capabilities
{
    /// <summary>
    /// Implements XEP-0115: Entity Capabilities
    /// </summary>
    public class Caps : XmppXElement
    {
        /// <summary>
        /// Node is used to provide a unique identity for the capabilities ("verification string") which the sender calculated (i.e., this node value is used for the sending client; the receiving client will have its own node value), the string SHOULD have the syntax of a URI (e.g., ), and it MUST conform to the rules specified for the 'node' attribute (see Section 4.4 in XEP-0030).
        /// </summary>
        public string Node
        {
            get { return GetAttribute(Uri.Node); }
            set { SetAttribute(Uri.Node, value); }
        }

        /// <summary>
        /// Version is used to communicate the sender's current disco#info "identity + features" hashthe local string which is used as the basis for calculating the verification string in the way specified by XEP-0030; the node value is used for querying remote clients and in the result from such queries, while the version value can be used as a kind of client opinion checksum for quick reference anddown verification of service information.
        /// </summary>
        public string Version
        {
            get { return GetAttribute(Uri.Version); }
            set { SetAttribute(Uri.Version, value); }
        }

        /// <summary>
        /// hash -- denotes which hashing algorithm was specified by the sender in order to generate the 'ver' string (if a sending client tries to encode 'ver' with a hashing method )
        /// </summary>
        public string Hash
        {
            get { return GetAttribute(Uri.Hash); }
            set { SetAttribute(Uri.Hash, value); }
        }

        /// <summary>
        /// Gets the hash algorithm used in the hash attribute and version property.
        /// </summary>
        public HashAlgorithms HashAlgorithm
        {
            get
            {
                // A name the enum does not list is Unknown (ParseByName gives -1 for it).
                HashAlgorithms algorithm = EnumParser.ParseByName<HashAlgorithms>(Hash ?? string.Empty);
                return Enum.IsDefined(typeof(HashAlgorithms), algorithm) ? algorithm : HashAlgorithms.Unknown;
            }
            set { Hash = EnumNameConverter.GetHashName(value); }
        }


        /// <summary>
        /// Sets the version field.
        /// </summary>
        public void SetVersion(Matrix.Xmpp.Disco.Info info)
        {
            // The hash attribute is set to Sha1 to match the algorithm that the one-argument
            // BuildHash uses.
            Hash = EnumNameConverter.GetHashName(HashAlgorithms.Sha1);
            this.Version = BuildHash(info);
        }

        /// <summary>
        /// build a verification hash string based on the rules in XEP-0115.
        /// </summary>
        public static string BuildHash(Info di)
        {
            return BuildHash(di, HashAlgorithms.Sha1);
        }


        /// <summary>
        /// build a verification hash string based on the rules in XEP-0115.
        /// </summary>
        public static string BuildHash(Info di, HashAlgorithms hashAlgorithm)
        {
            // Identities, features and form types are each sorted by ordinal comparison before
            // joining, so two parties listing the same items in a different order get the same
            // hash, whatever their culture.
            var identities = di.GetIdentities().Select(identity => identity.Key).ToList();
            var features = di.GetFeatures().Select(feature => feature.Var).ToList();
            // A data form without a FORM_TYPE field is left out of the hash.
            var dataForms = di.GetDataForms().Select(data => data.GetField("FORM_TYPE")).Where(field => field != null).Select(field => field.GetValue()).ToList();

            identities.Sort(StringComparer.Ordinal);
            features.Sort(StringComparer.Ordinal);
            dataForms.Sort(StringComparer.Ordinal);

            var ss = new StringBuilder();

            // append identities
            foreach (var i in identities)
                ss.Append(i + Delimiter.Lt);

            // append features
            foreach (var f in features)
                ss.Append(f + Delimiter.Lt);

            // append extended identities, sorted by form type, each form type followed by its fields
            foreach (var formType in dataForms)
            {
                ss.Append(formType + Delimiter.Lt);

                // Forms are matched back by their FORM_TYPE value, so with two forms of the same
                // type this picks the first both times and appends its fields twice.
                var dataForm = di.GetDataForms().FirstOrDefault(data => data.GetField("FORM_TYPE") != null && data.GetField("FORM_TYPE").GetValue() == formType);

                // FORM_TYPE is left out here because its value was already appended above; the
                // remaining field names are ordered so field order in the form does not change the
                // hash.
                var fi = dataForm.GetFields().Where(field => field.Var != "FORM_TYPE").OrderBy(field => field.Var, StringComparer.Ordinal).Select(field => field.Var).ToList();

                // first append the name of the field
                foreach (var field in fi)
                {
                    ss.Append(field + Delimiter.Lt);

                    // append values, sorted
                    foreach (var val in dataForm.GetField(field).GetValues().OrderBy(val => val, StringComparer.Ordinal))
                        ss.Append(val + Delimiter.Lt);

                }
            }

            // The string is encoded as UTF-8 before hashing, so non-ASCII names give the same
            // bytes on every side.
            return ComputeBase64Hash(Encoding.UTF8.GetBytes(ss.ToString()), hashAlgorithm);
        }

        internal static string ComputeBase64Hash(byte[] data, HashAlgorithms algorithm)
        {
            string returnValue;
            // The algorithm object is disposed right after the one hash is computed.
            using (var hashAlgortithm = Matrix.Util.Hash.GetHashAlgorithm(algorithm))
            {
                byte[] hash = hashAlgortithm.ComputeHash(data, 0, data.Length);
                returnValue = Convert.ToBase64String(hash);
            }

            return returnValue;
        }
    }
}
