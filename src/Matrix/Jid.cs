/*
 * Splits an address string into user, server and resource, prepares each part through
 * PasswordHelper, and keeps only the prepared forms. ToString rebuilds the address from those
 * parts. Equals, GetHashCode and the operators all compare that string, so equality follows the
 * preparation. Strings convert to Jid implicitly, and that conversion parses and can throw.
 */
using System;

namespace Matrix
{
    /// <summary>
    /// An XMPP address, user@server/resource. Its parts are prepared with their stringprep
    /// profiles, so two spellings of one address are equal.
    /// </summary>
    public class Jid
    {
        private string user;
        private string server;
        private string resource;

        /// <summary>
        /// Parses and prepares jid; a part with a character its profile prohibits throws.
        /// </summary>
        public Jid(string jid)
        {
            // The first slash ends the bare part, so a resource may hold slashes; the last at sign
            // then splits user from server. For "a@b/c/d" the user is "a", the server "b" and the
            // resource "c/d".
            int slash = jid.IndexOf('/');
            string bare = slash < 0 ? jid : jid.Substring(0, slash);
            int at = bare.LastIndexOf('@');
            if (at >= 0)
                user = PrepareUser(bare.Substring(0, at));
            server = PrepareServer(at < 0 ? bare : bare.Substring(at + 1));
            if (slash >= 0)
                resource = PrepareResource(jid.Substring(slash + 1));
        }

        public string User
        {
            get { return user; }
        }

        public string Server
        {
            get { return server; }
        }

        public string Resource
        {
            get { return resource; }
            // Null clears the resource; any other value is prepared the same way the constructor
            // prepares it.
            set { resource = value == null ? null : PrepareResource(value); }
        }

        /// <summary>
        /// The address without its resource.
        /// </summary>
        public string Bare
        {
            get { return string.IsNullOrEmpty(user) ? server : user + "@" + server; }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(resource) ? Bare : Bare + "/" + resource;
        }

        public override bool Equals(object obj)
        {
            Jid other = obj as Jid;
            // Because ToString treats a null and an empty resource alike, those two addresses
            // compare equal.
            return (object)other != null && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public static bool operator ==(Jid a, Jid b)
        {
            // The casts to object keep this operator from calling itself.
            return (object)a == null ? (object)b == null : a.Equals(b);
        }

        public static bool operator !=(Jid a, Jid b)
        {
            return !(a == b);
        }

        public static implicit operator Jid(string jid)
        {
            return jid == null ? null : new Jid(jid);
        }

        public static explicit operator string(Jid jid)
        {
            return (object)jid == null ? null : jid.ToString();
        }

        public static string PrepareUser(string user)
        {
            return PasswordHelper.PrepareNode(user);
        }

        public static string PrepareServer(string server)
        {
            return PasswordHelper.Prepare(server);
        }

        public static string PrepareResource(string resource)
        {
            return PasswordHelper.PrepareResource(resource);
        }
    }
}
