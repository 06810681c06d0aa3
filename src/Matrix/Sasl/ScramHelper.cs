/*
 * Builds and checks the messages of a SCRAM exchange for either side. The client calls
 * GenerateFirstClientMessage and then GenerateFinalClientMessage, and the server calls
 * GenerateFirstServerMessage and then GenerateFinalServerMessage. The nonces, the first messages
 * and the server's stored and server keys are kept in instance fields, so each second call depends
 * on the first call having run on the same instance. Both sides derive a salted password with
 * PBKDF2 and turn it into keys with Hash.HMAC and Hash.Sha1HashBytes. They then sign one auth
 * message made of the client-first-bare, server-first and final-without-proof messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Matrix.Util;

namespace Matrix.Sasl
{
    public class ScramHelper
    {
        /// <summary>
        /// Holds the whole first message, gs2 header included; the client side later drops its
        /// first three characters and the server side drops everything up to the second comma.
        /// </summary>
        private string firstClientMsg;
        private string firstServerMsg;
        private string clientNonce;
        private string serverNonce;
        private byte[] serverSalt;
        private byte[] serverKey;
        private byte[] storedKey;

       

        /// <summary>
        /// For user "a,b" and nonce N the result is "n,,n=a=2Cb,r=N"; the nonce and the message are
        /// stored for GenerateFinalClientMessage.
        /// </summary>
        public string GenerateFirstClientMessage(string user)
        {
            this.clientNonce = this.GenerateClientNonce();

            var sb = new StringBuilder("n,");
            sb.Append(",");
            sb.Append("n=");
            sb.Append(Saslify(user));
            sb.Append(',');
            sb.Append("r=");
            sb.Append(this.clientNonce);
            this.firstClientMsg = sb.ToString();
            return firstClientMsg;
        }

        public string GenerateFinalClientMessage(string sMessage, string password)
        {
            var dict = ParseMsg(sMessage);

            // The server's r value is the client nonce with the server part appended, so cutting
            // off clientNonce.Length characters leaves the server part: "abc" and "abcXYZ" give
            // "XYZ", which the lines below join back. A server r shorter than the client nonce
            // makes Substring throw.
            var combinedNonce = dict["r"].Substring(this.clientNonce.Length);
            var salt = dict["s"];
            var iterations = dict["i"];

            // Drops the three-character "n,," header written by GenerateFirstClientMessage.
            var clientFirstMessageBare = firstClientMsg.Substring(3);

            var sb = new StringBuilder("c=biws,");
            sb.Append("r=");
            sb.Append(this.clientNonce);
            sb.Append(combinedNonce);
            string clientFinalMessageWithoutProof = sb.ToString();

            // The server builds this string from its own copies of the same three messages, and
            // the proof is an HMAC over it, so any difference in them fails verification.
            var authMessage = string.Concat(clientFirstMessageBare, ",", sMessage, ",", clientFinalMessageWithoutProof);

            var saltedPassword = this.GetSaltedPassword(password, Convert.FromBase64String(salt), Convert.ToInt32(iterations));

            var clientKey = Hash.HMAC(saltedPassword, "Client Key");
            var clientStoredKey = Hash.Sha1HashBytes(clientKey);

            var clientSignature = Hash.HMAC(clientStoredKey, authMessage);
            // The server removes the signature from this proof by XOR to recover the client key.
            var clientProof = XOR(clientKey, clientSignature);

            string clientFinalMsg = clientFinalMessageWithoutProof;
            clientFinalMsg += ",p=";
            clientFinalMsg += Convert.ToBase64String(clientProof);
            return clientFinalMsg;
        }

        public string GetUserFromFirstClientMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return null;

            var dict = ParseMsg(msg);
            if (dict.Count == 0)
                return null;

            // The n value comes back still escaped the way Saslify wrote it; a message that has
            // pairs but no n key throws KeyNotFoundException.
            return dict["n"];
        }

        public string GenerateFirstServerMessage(string msg, string pass)
        {
            var dict = ParseMsg(msg);
            string nonce = dict["r"];
            string user = dict["n"];
            this.serverNonce = this.GenerateServerNonce();
            this.serverSalt = this.GenerateSalt();

            // The same 4096 is sent as i= below, so the client derives the same salted password.
            var saltedPassword = this.GetSaltedPassword(pass, this.serverSalt, 4096); 

            var clientKey = Hash.HMAC(saltedPassword, "Client Key");

            this.storedKey = Hash.Sha1HashBytes(clientKey);

            this.serverKey = Hash.HMAC(saltedPassword, "Server Key");
            

            var sb = new StringBuilder("r=");
            sb.Append(nonce + this.serverNonce);
            sb.Append(',');
            sb.Append("s=");
            sb.Append(Convert.ToBase64String(this.serverSalt));
            sb.Append(',');
            sb.Append("i=");
            sb.Append(4096);

            // Stored with its gs2 header; GenerateFinalServerMessage strips that header before
            // building the auth message.
            this.firstClientMsg = msg;
            this.firstServerMsg = sb.ToString();
            return firstServerMsg;
        }

        public string GenerateFinalServerMessage(string finalClient)
        {
            var dict = ParseMsg(finalClient);
            var channelBinding = dict["c"];
            var nonce = dict["r"];
            var proof = dict["p"];

            var decodedProof = Convert.FromBase64String(proof);

            var clientFirstMessageBare = this.GetClientFirstMessageBare(this.firstClientMsg);
            var clientFinalWithoutProof = this.RemoveProofFromClient(finalClient);

            var authMessage = string.Concat(clientFirstMessageBare, ",", this.firstServerMsg, ",", clientFinalWithoutProof);

            var clientSignature = Hash.HMAC(this.storedKey, authMessage);
            var serverSignature = Hash.HMAC(this.serverKey, authMessage);

            var clientValidation = XOR(clientSignature, decodedProof); // XOR = clientKey
            
            // Hashing the recovered key gives storedKey only for the right password; any other
            // input yields null instead of the v= reply carrying the server signature.
            bool valid = ByteArrayComparer.AreEqual(storedKey, Hash.Sha1HashBytes(clientValidation));
            if (valid)
            {
                return "v=" + Convert.ToBase64String(serverSignature);
            }          
            return null;
        }

        private byte[] GenerateSalt()
        {
            return RandomHelper.GenerateRandomBytes(20);
        }

        /// <summary>
        /// 24 random bytes become 32 Base64 characters, none of them a comma, so ParseMsg can still
        /// split the message.
        /// </summary>
        private string GenerateClientNonce()
        {
            var key = RandomHelper.GenerateRandomBytes(24);
            return Convert.ToBase64String(key);
        }

        private string GenerateServerNonce()
        {
            var key = RandomHelper.GenerateRandomBytes(24);
            return Convert.ToBase64String(key);
        }

        private static Dictionary<string, string> ParseMsg(string str)
        {
            // Parts without '=' (the "n" and empty parts of the gs2 header) are skipped, values
            // keep any later '=', and the first of duplicate keys wins: "r=ab,s=QQ==,i=4096" gives
            // r "ab", s "QQ==", i "4096".
            string[] keyValuePairs = str.Split(new char[] { ',' });
            Dictionary<string, string> d = new Dictionary<string, string>();

            foreach (string kvp in keyValuePairs)
            {
                int i = kvp.IndexOf('=');
                if (i != -1)
                {
                    string key = kvp.Substring(0, i);
                    string value = kvp.Substring(i + 1);

                    if (!d.ContainsKey(key))
                        d.Add(key, value);
                }
            }
            return d;
        }

        private byte[] GetSaltedPassword(string pass, byte[] salt, int i)
        {
            var k = new Rfc2898DeriveBytes(pass, salt, i);
            // 20 bytes is the SHA-1 output size of PBKDF2's default HMAC-SHA1.
            return k.GetBytes(20);
        }

        private byte[] XOR(byte[] buffer1, byte[] buffer2)
        {
            // The result takes buffer1's length; buffer2 must be at least that long, or the
            // indexing throws.
            byte[] bytes = new byte[buffer1.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(buffer1[i] ^ buffer2[i]);
            }
            return bytes;
        }



        private static string Saslify(string str)
        {
            // '=' is escaped first so the '=' inside "=2C" is not escaped again: "a,b=c" becomes
            // "a,b=3Dc", then "a=2Cb=3Dc".
            string s = str.Replace("=", "=3D");
            s = s.Replace(",", "=2C");
            return s;
        }

        private string RemoveProofFromClient(string client)
        {
            // The proof is the last attribute; a message without ",p=" gives -1 and Substring
            // throws.
            int indexOfLastComma = client.LastIndexOf(",p=");
            return client.Substring(0, indexOfLastComma);

        }

        private string GetClientFirstMessageBare(string client)
        {
            // The client-first message without its gs2 header ("n,," or "n,a=authzid,"): the
            // bare message that starts with n=user and that the client puts in its auth message.
            int index = client.IndexOf(',', client.IndexOf(',') + 1) + 1;
            // For "n,,n=u,r=x" the commas at 1 and 2 give index 3 and the result "n=u,r=x".
            return client.Substring(index);
        }
    }
}
