/*
 * Checks XMPP features carried in IQ and message stanzas between two live sessions. The cases are
 * XML-RPC calls answered by a responder written in the test, a licence query after loading an
 * invalid licence string, a message carrying several payload extensions at once, and login with
 * SRV resolution on. Every test opens its clients through a Login created per instance and
 * disposed afterwards. OpenBob also captures bob's bound full JID, because the IQs must be
 * addressed to his resource. Replies are awaited through Login.Await, which returns the value
 * passed to its done callback.
 */
using System;
using System.Linq;
using Matrix.License;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Rpc;
using Xunit;

namespace Matrix.Tests
{
    public class RestTests : IDisposable
    {
        private readonly Login login = new Login();

        public void Dispose()
        {
            login.Dispose();
        }

        private Jid OpenBob(out XmppClient bob)
        {
            // Returns bob's full JID as reported by OnBind; the handler is attached before opening
            // so the bind cannot be missed, and full is read only after login.Open returns.
            bob = login.Client("bob", "Secret2");
            Jid full = null;
            bob.OnBind += (s, e) => full = e.Jid;
            login.Open(bob);
            return full;
        }

        [Fact]
        public void XmlRpcCallIsReadAndAnsweredAndAFaultBecomesAnException()
        {
            var alice = login.Open(login.Client("alice", "Secret1"));
            XmppClient bob;
            Jid bobJid = OpenBob(out bob);
            // A fixed timestamp with whole seconds is sent, so the equality check after the round
            // trip compares values that the XML-RPC date form can carry.
            var date = new DateTime(2026, 5, 6, 7, 8, 9);
            Parameters received = null;
            // Bob's responder handles only set IQs whose query is an Rpc element and ignores all
            // others; it records the call's parameters and replies with the same id so alice's
            // IqFilter can match the reply.
            bob.OnIq += (s, e) =>
            {
                var rpc = e.Iq.Query as Rpc;
                if (rpc == null || e.Iq.Type != IqType.Set)
                    return;
                received = rpc.MethodCall.GetParameters();
                var response = new MethodResponse();
                // A call to fail is answered with a fault built from an XmlRpcException with code
                // 7; any other method gets the single string ok: plus the method name, so m gives
                // ok:m.
                response.SetParameters(rpc.MethodCall.MethodName == "fail"
                    ? new Parameters { new XmlRpcException(7, "no") }
                    : new Parameters { "ok:" + rpc.MethodCall.MethodName });
                var reply = new Iq { To = e.Iq.From, Id = e.Iq.Id, Type = IqType.Result };
                reply.Add(new Rpc { MethodResponse = response });
                bob.Send(reply);
            };

            // Wraps a method call in a set IQ to bob's full JID and generates an id for reply
            // matching. It returns the parameters of the response Rpc, and because it casts the
            // reply's query to Rpc, an error reply without one throws.
            Func<string, Parameters, Parameters> call = (method, parameters) => Login.Await<Parameters>(done =>
            {
                var methodCall = new MethodCall { MethodName = method };
                methodCall.SetParameters(parameters);
                var iq = new Iq { To = bobJid, Type = IqType.Set };
                iq.GenerateId();
                iq.Add(new Rpc { MethodCall = methodCall });
                alice.IqFilter.SendIq(iq, (s, e) => done(((Rpc)e.Iq.Query).MethodResponse.GetParameters()));
            });

            // One value of each XML-RPC type covered: string, int, boolean, date, base64 bytes, a
            // nested array and a struct with two members.
            var sent = new Parameters { "text", 42, true, date, new byte[] { 1, 2, 255 }, new Parameters { "a", 2 }, new StructParameter { { "k", "v" }, { "n", 3 } } };
            Parameters answer = call("m", sent);

            Assert.Equal("ok:m", answer.Single());
            Assert.Equal("text", received[0]);
            Assert.Equal(42, received[1]);
            Assert.Equal(true, received[2]);
            Assert.Equal(date, received[3]);
            Assert.Equal(new byte[] { 1, 2, 255 }, received[4]);
            // The nested array comes back as Parameters and is compared element by element with an
            // object array.
            Assert.Equal(new object[] { "a", 2 }, (Parameters)received[5]);
            var member = (StructParameter)received[6];
            Assert.Equal("v", member["k"]);
            Assert.Equal(3, member["n"]);

            // The fault arrives as the single response value, an XmlRpcException, instead of being
            // thrown from call; its code and message survive the round trip.
            var fault = Assert.IsType<XmlRpcException>(call("fail", new Parameters { 1 }).Single());
            Assert.Equal(7, fault.Code);
            Assert.Equal("no", fault.Message);
        }

        [Fact]
        public void NoLicenceIsLoadedByAStringThatIsNotALicenceAndAQueryGetsAnError()
        {
            // A string that is not a licence must leave the manager unlicensed, with no licence
            // document.
            LicenseManager.SetLicense("not a licence");
            Assert.False(LicenseManager.IsLicensed());
            Assert.Null(LicenseManager.GetLicenseDocument());

            var alice = login.Open(login.Client("alice", "Secret1"));
            XmppClient bob;
            Jid bobJid = OpenBob(out bob);
            // Sends a get IQ with a license element to bob's full JID; bob's session has no
            // handler for it here, and the reply must be an error.
            var reply = Login.Await<Iq>(done =>
            {
                var iq = new Iq { To = bobJid, Type = IqType.Get };
                iq.GenerateId();
                iq.Add(new LicenseElement());
                alice.IqFilter.SendIq(iq, (s, e) => done(e.Iq));
            });
            Assert.Equal(IqType.Error, reply.Type);
        }

        [Fact]
        public void PayloadsGoFromAToBWithTheSameValues()
        {
            var alice = login.Open(login.Client("alice", "Secret1"));
            XmppClient bob;
            OpenBob(out bob);
            // The stamp is UTC, so comparing it with ToUniversalTime after parsing does not depend
            // on the machine's time zone.
            var stamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var photo = new Matrix.Xmpp.Vcard.Photo { Type = "image/png", Binval = new byte[] { 9, 8, 7 } };
            var vcard = new Matrix.Xmpp.Vcard.Vcard();
            vcard.Add(photo);
            // The true argument marks the address preferred; IsWork is set as well, and the check
            // below requires home to stay unset.
            vcard.Add(new Matrix.Xmpp.Vcard.Email("alice@example.org", true) { IsWork = true });
            var search = new Matrix.Xmpp.Search.Search { First = "Al", Nick = "al" };
            search.Add(new Matrix.Xmpp.Search.SearchItem { Jid = "al@example.com", Last = "Ice" });
            var form = new Matrix.Xmpp.XData.Data(Matrix.Xmpp.XData.FormType.Form) { Title = "t" };
            // A list-single field with value red and two options; after the round trip the value
            // and the label of the blue option are checked.
            var field = new Matrix.Xmpp.XData.Field("color", "red") { Type = Matrix.Xmpp.XData.FieldType.ListSingle };
            field.AddOption(new Matrix.Xmpp.XData.Option("Red", "red"));
            field.AddOption(new Matrix.Xmpp.XData.Option("Blue", "blue"));
            form.AddField(field);
            var html = new Matrix.Xmpp.XHtmlIM.Html { Body = new Matrix.Xmpp.XHtmlIM.Body() };
            html.Body.InnerXHtml = "<p>draft</p>";
            // Setting InnerXHtml again replaces the earlier content, and the final assertion
            // expects only this second markup, including the text before the paragraph.
            html.Body.InnerXHtml = "Hi, <p>I am <em>here</em></p>";
            var message = new Message { To = "bob@example.com", Body = "payloads" };
            // Element<T> reads back one child per type, so each payload kind is added only once to
            // this message.
            message.Add(vcard, search, new Matrix.Xmpp.Version.Version { Name = "n", Ver = "1.2", Os = "os" }, form, new Matrix.Xmpp.Delay.Delay { Stamp = stamp }, html);

            Message read = Login.Await<Message>(done =>
            {
                // The handler is attached before sending, so the message cannot arrive unobserved.
                bob.OnMessage += (s, e) => done(e.Message);
                alice.Send(message);
            });

            var readVcard = read.Element<Matrix.Xmpp.Vcard.Vcard>();
            Assert.Equal(new byte[] { 9, 8, 7 }, readVcard.Element<Matrix.Xmpp.Vcard.Photo>().Binval);
            Assert.Equal("image/png", readVcard.Element<Matrix.Xmpp.Vcard.Photo>().Type);
            var email = readVcard.Element<Matrix.Xmpp.Vcard.Email>();
            Assert.True(email.IsWork && email.IsPreferred && !email.IsHome);
            Assert.Equal("alice@example.org", email.Address);
            var readSearch = read.Element<Matrix.Xmpp.Search.Search>();
            Assert.Equal("Al", readSearch.First);
            Assert.Equal("Ice", readSearch.Element<Matrix.Xmpp.Search.SearchItem>().Last);
            Assert.Equal("al@example.com", readSearch.Element<Matrix.Xmpp.Search.SearchItem>().Jid.ToString());
            Assert.Equal("1.2", read.Element<Matrix.Xmpp.Version.Version>().Ver);
            var readForm = read.Element<Matrix.Xmpp.XData.Data>();
            Assert.Equal(Matrix.Xmpp.XData.FormType.Form, readForm.Type);
            var readField = readForm.GetField("color");
            Assert.Equal(Matrix.Xmpp.XData.FieldType.ListSingle, readField.Type);
            Assert.Equal("red", readField.GetValue());
            Assert.Equal(new[] { "Blue" }, readField.GetOptions().Where(o => o.Value == "blue").Select(o => o.Label));
            // The parsed stamp is converted to UTC before comparing, so the kind of DateTime that
            // parsing produces does not matter.
            Assert.Equal(stamp, read.Element<Matrix.Xmpp.Delay.Delay>().Stamp.ToUniversalTime());
            Assert.Equal("Hi, <p>I am <em>here</em></p>", read.Element<Matrix.Xmpp.XHtmlIM.Html>().Body.InnerXHtml);
        }

        [Fact]
        public void LoginCompletesWhenTheSrvLookupFails()
        {
            var client = login.Client("alice", "Secret1");
            // With SRV resolution on, a failed lookup must not stop login; afterwards the client's
            // hostname is the loopback address.
            client.ResolveSrvRecords = true;
            login.Open(client);
            Assert.Equal("127.0.0.1", client.Hostname);
        }
    }
}
