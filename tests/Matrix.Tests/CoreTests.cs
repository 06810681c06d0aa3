/*
 * Covers the XML and JID layer without any server. Stanzas written with ToString and parsed back
 * by XmppXElement.LoadXml must keep their values, defaults and removed attributes, and the tag
 * helpers must keep one element per name. JIDs must be prepared and compared part by part, and
 * ModularSigner must verify its own signature. Each test builds its own objects, so no state is
 * shared between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Delay;
using Xunit;

namespace Matrix.Tests
{
    public class CoreTests
    {
        [Fact]
        public void StanzaIsWrittenAndReadBackIntoTheSameValues()
        {
            var stamp = new DateTime(2026, 12, 14, 10, 30, 0, DateTimeKind.Utc);
            var message = new Message { To = "bob@example.com/home", From = "alice@example.com/work", Id = "m1", Type = MessageType.Chat, Body = "hi <there> & you" };
            // An integer attribute and a Delay child check that typed attributes and extension
            // elements survive the round trip. The body holds characters that must be escaped in
            // XML.
            message.SetAttribute("extra", 42);
            message.Add(new Delay { Stamp = stamp });

            var read = XmppXElement.LoadXml(message.ToString()) as Message;

            Assert.NotNull(read);
            Assert.Equal(new Jid("bob@example.com/home"), read.To);
            Assert.Equal(new Jid("alice@example.com/work"), read.From);
            Assert.Equal("m1", read.Id);
            Assert.Equal(MessageType.Chat, read.Type);
            Assert.Equal("hi <there> & you", read.Body);
            Assert.Equal(42, read.GetAttributeInt("extra"));
            // The stamp was written as UTC, so the value read back is converted to UTC before
            // comparing.
            Assert.Equal(stamp, read.Element<Delay>().Stamp.ToUniversalTime());

            var iq = new Iq { Type = IqType.Get, To = "example.com" };
            iq.GenerateId();
            // The iq goes through ToString(false) and must keep the Id that GenerateId produced.
            var readIq = (Iq)XmppXElement.LoadXml(iq.ToString(false));
            Assert.Equal(IqType.Get, readIq.Type);
            Assert.Equal(iq.Id, readIq.Id);
        }

        [Fact]
        public void AbsentAttributesAndTagsReadAsTheirDefaults()
        {
            var presence = new Presence();
            Assert.Equal(PresenceType.Available, presence.Type);
            Assert.Equal(Show.None, presence.Show);
            Assert.Equal(MessageType.Normal, new Message().Type);

            presence.Type = PresenceType.Unavailable;
            presence.Show = Show.DoNotDisturb;
            var read = (Presence)XmppXElement.LoadXml(presence.ToString());
            Assert.Equal(PresenceType.Unavailable, read.Type);
            Assert.Equal(Show.DoNotDisturb, read.Show);
            // Setting the type back to Available must drop the type attribute rather than write
            // it, matching a fresh presence that reads Available with no attribute.
            presence.Type = PresenceType.Available;
            Assert.False(presence.HasAttribute("type"));
        }

        [Fact]
        public void TagAndChildHelpersKeepOneElementPerName()
        {
            var message = new Message();
            message.SetTag("subject", "a");
            message.SetTag("subject", "b");
            Assert.Equal("b", message.GetTag("subject"));
            message.SetOrRemoveTag("flag", true);
            Assert.True(message.HasTag("flag"));
            message.SetOrRemoveTag("flag", false);
            Assert.False(message.HasTag("flag"));

            message.Replace(new Delay());
            message.Replace(new Delay());
            Assert.Single(message.Elements<Delay>());
            // Replace<Delay>(null) removes the single Delay left by the two replaces above, so
            // none remains.
            message.Replace<Delay>(null);
            Assert.Null(message.Element<Delay>());
        }

        [Fact]
        public void JidsAreParsedPreparedAndCompared()
        {
            // User and server are lower-cased while the resource keeps its case. So this JID
            // equals one with a lower-case user and server, but not one with a lower-case
            // resource. Equal JIDs must also hash alike so dictionary lookups find them.
            var jid = new Jid("User@Example.COM/Home");
            Assert.Equal("user", jid.User);
            Assert.Equal("example.com", jid.Server);
            Assert.Equal("Home", jid.Resource);
            Assert.Equal("user@example.com", jid.Bare);
            Assert.Equal("user@example.com/Home", jid.ToString());

            var other = new Jid("user@example.com/Home");
            Assert.Equal(jid, other);
            Assert.True(jid == other);
            Assert.Equal(jid.GetHashCode(), other.GetHashCode());
            Assert.NotEqual(jid, new Jid("user@example.com/home"));
            Assert.True(new Dictionary<Jid, int> { { jid, 1 } }.ContainsKey(other));

            // A JID with only a server part has a null User and a Bare equal to the prepared
            // server.
            var server = new Jid("Example.com");
            Assert.Null(server.User);
            Assert.Equal("example.com", server.Bare);
        }

        /// <summary>
        /// Each case pairs a raw resource with the string Resource must return after NFKC. Some
        /// inputs are already normalised and must come back unchanged.
        /// </summary>
        [Theory]
        [InlineData("\u1100\u1161", "\uAC00")]
        [InlineData("\uAC00\u11C3", "\uAC00\u11C3")]
        [InlineData("\u1100\u0301\u1161", "\u1100\u0301\u1161")]
        [InlineData("e\u0301\uFB01", "\u00E9fi")]
        public void ResourcesAreNormalisedAsNfkc(string resource, string prepared)
        {
            Assert.Equal(prepared, new Jid("user@example.com/" + resource).Resource);
        }

        [Fact]
        public void SignerVerifiesItsOwnSignatureAndRefusesAnAllZeroOne()
        {
            // Numbers are built from the reversed BitConverter bytes of a long. The public key g^x
            // mod p is computed independently with BigInteger.ModPow, so the signer is checked
            // against a key pair it did not make.
            Func<long, BigNumber> number = v => new BigNumber(BitConverter.GetBytes(v).Reverse().ToArray());
            long p = 2147483647, g = 7, x = 12345;
            var key = new EntryQuad { Modulus = number(p), Generator = number(g), PublicKey = number((long)System.Numerics.BigInteger.ModPow(g, x, p)), PrivateKey = number(x) };
            byte[] data = { 1, 2, 3 };
            Assert.True(ModularSigner.VerifySignature(data, ModularSigner.Sign(data, key), key));
            // An eight-byte signature of zeros over a single zero byte must fail verification.
            Assert.False(ModularSigner.VerifySignature(new byte[] { 0 }, new byte[8], key));
        }

        [Fact]
        public void JidWithAProhibitedCharacterIsRefused()
        {
            // Both a space in the user part and a prohibited character at the start of the
            // resource must make the constructor throw; the exception type is not checked.
            Assert.ThrowsAny<Exception>(() => new Jid("a b@example.com"));
            Assert.ThrowsAny<Exception>(() => new Jid("user@example.com/\u200Ebad"));
        }
    }
}
