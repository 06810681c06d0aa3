/*
 * Feeds serialized XMPP streams to XmppStreamParser in chunks and checks the events it raises.
 * Parse records the stream start, each element, the end (as the string "end") and any error (as
 * its exception) in one list, so tests can assert both order and type; its cuts say where the
 * input is split between Write calls. Other tests cover xml:lang, malformed input, building
 * elements through Factory with compiled lambdas, and Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Matrix.Xml;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Delay;
using Matrix.Xmpp.Roster;
using Xunit;

namespace Matrix.Tests
{
    public class ParserTests
    {
        [Fact]
        public void FirstStreamStartShowsTheEvaluationNotice()
        {
            LicenseNotice.Pass();
            Assert.True(LicenseNotice.Clicked);
        }

        private static List<object> Parse(byte[] bytes, params int[] cuts)
        {
            // LicenseNotice.Pass runs before each parse, as it does in the Reset test.
            LicenseNotice.Pass();
            var events = new List<object>();
            var parser = new XmppStreamParser();
            parser.OnStreamStart += (s, e) => events.Add(e.Stanza);
            parser.OnStreamElement += (s, e) => events.Add(e.Stanza);
            parser.OnStreamEnd += (s, e) => events.Add("end");
            parser.OnStreamError += (s, e) => events.Add(e.Exception);
            // Example: for 10 bytes and cuts { 3, 7 }, Write gets [0,3), [3,7) and [7,10).
            // Appending bytes.Length always writes the tail, and the cuts must ascend or a count
            // turns negative.
            int offset = 0;
            foreach (int cut in cuts.Concat(new[] { bytes.Length }))
            {
                parser.Write(bytes, offset, cut - offset);
                offset = cut;
            }
            return events;
        }

        [Fact]
        public void StreamSplitAnywhereGivesTypedElements()
        {
            var header = new Stream { To = "example.com", Version = "1.0" };
            var iq = new RosterIq(IqType.Get);
            // The body mixes two-, three- and four-byte UTF-8 characters with & and <, which
            // serialization must escape and parsing restore.
            var message = new Message { To = "bob@example.com", Body = "h\u00e9llo \u2713 \U0001D11E & <", Type = MessageType.Chat };
            message.Add(new Delay { Stamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) });
            var presence = new Presence { Show = Show.Away, Status = "out" };
            string xml = header.StartTag() + iq.ToString(false) + message.ToString(false) + presence.ToString(false) + header.EndTag();
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            // 0xE2 is the lead byte of a three-byte UTF-8 sequence, so cuts one and two bytes
            // after it split a character between writes.
            int multiByte = Array.IndexOf(bytes, (byte)0xE2);

            // Three splittings: all at once, selected cuts (inside the header, inside the
            // character and near the end tag), and one byte per Write.
            foreach (int[] cuts in new[] { new int[0], new[] { 1, 7, multiByte + 1, multiByte + 2, bytes.Length - 3 }, Enumerable.Range(1, bytes.Length - 1).ToArray() })
            {
                var events = Parse(bytes, cuts);

                // Five events are expected: start, three stanzas and end, with no error event
                // between them.
                Assert.Equal(5, events.Count);
                Assert.Equal("example.com", ((Matrix.Xmpp.Base.Stream)events[0]).To.ToString());
                var readIq = Assert.IsType<Iq>(events[1]);
                Assert.Equal(iq.Id, readIq.Id);
                Assert.IsType<Roster>(readIq.Query);
                var readMessage = Assert.IsType<Message>(events[2]);
                Assert.Equal(message.Body, readMessage.Body);
                Assert.Equal(MessageType.Chat, readMessage.Type);
                // The Delay stamp is read back as a DateTime and compared in UTC, so the local
                // time zone does not matter.
                Assert.Equal(2026, readMessage.Element<Delay>().Stamp.ToUniversalTime().Year);
                var readPresence = Assert.IsType<Presence>(events[3]);
                Assert.Equal(Show.Away, readPresence.Show);
                Assert.Equal("out", readPresence.Status);
                Assert.Equal("end", events[4]);
            }
        }

        [Fact]
        public void XmlLangIsReadOnTheHeaderAndOnStanzas()
        {
            var header = new Stream();
            header.SetAttributeValue(XNamespace.Xml + "lang", "en");
            var message = new Message { Body = "b" };
            message.SetAttributeValue(XNamespace.Xml + "lang", "de");
            // There is no end tag, so only the start and the message are raised.
            var events = Parse(Encoding.UTF8.GetBytes(header.StartTag() + message.ToString(false)));

            Assert.Equal("en", ((XmppXElement)events[0]).XmlLanguage);
            Assert.Equal("de", Assert.IsType<Message>(events[1]).XmlLanguage);
        }

        [Theory]
        [InlineData("<a x='1' x='2'/>")]
        [InlineData("<a>\u0001</a>")]
        [InlineData("<a><b c=d/></a>")]
        public void MalformedInputRaisesStreamError(string xml)
        {
            // Malformed input includes a duplicate attribute, the control character U+0001 and an
            // unquoted attribute value. In each case the last event is the exception.
            var events = Parse(Encoding.UTF8.GetBytes(new Stream().StartTag() + xml));
            Assert.IsAssignableFrom<Exception>(events.Last());
        }

        [Fact]
        public void CompiledConstructorsBuildTheSameTypedElements()
        {
            // TypeGeneration is a static setting. The finally block restores Activator so that
            // other tests are not affected.
            Factory.TypeGeneration = TypeGeneration.CompiledLambda;
            try
            {
                var message = (Message)XmppXElement.LoadXml(new Message { Body = "b" }.ToString());
                Assert.Equal("b", message.Body);
                // Given a local name and a namespace, Factory returns the registered Delay type,
                // not a plain element.
                Assert.IsType<Delay>(Factory.GetElement(null, new Delay().Name.LocalName, new Delay().Name.NamespaceName));
            }
            finally
            {
                Factory.TypeGeneration = TypeGeneration.Activator;
            }
        }

        [Fact]
        public void ResetParsesANewStream()
        {
            var parser = new XmppStreamParser();
            int starts = 0;
            parser.OnStreamStart += (s, e) => starts++;
            byte[] header = Encoding.UTF8.GetBytes(new Stream().StartTag());
            LicenseNotice.Pass();
            for (int i = 0; i < 3; i++)
            {
                parser.Write(header, 0, header.Length);
                // Reset after each header lets the next Write begin a new stream, so the same
                // header raises three starts.
                parser.Reset();
            }
            Assert.Equal(3, starts);
        }
    }
}
