/*
 * Runs external components against the test server's component listener. Each test builds
 * components through NewComponent, opens them with Open and checks which handshake event fired.
 * The last test then has a client exchange a message and a ping with an echoing component. The
 * constructor starts the listener once per test instance and keeps its port. Dispose closes every
 * component that NewComponent recorded before it disposes the login harness, so components must
 * only be created through NewComponent.
 */
using System;
using System.Collections.Generic;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Xunit;
using Component = Matrix.Xmpp.Component;

namespace Matrix.Tests
{
    public class ComponentTests : IDisposable
    {
        private const string Secret = "shared-secret";
        private const string Domain = "echo.example.com";
        private readonly Login login = new Login();
        private readonly List<Component.XmppComponent> components = new List<Component.XmppComponent>();
        private readonly int port;

        public ComponentTests()
        {
            // The port StartComponents returns, not the 0 passed in, is the one NewComponent
            // connects to.
            port = login.Server.StartComponents(0, Secret);
        }

        public void Dispose()
        {
            foreach (var component in components)
                component.Close();
            login.Dispose();
        }

        private Component.XmppComponent NewComponent(string secret)
        {
            // Every component claims the same Domain and only the password differs per call, so
            // one test can try a wrong secret and then the right one for that domain.
            var component = new Component.XmppComponent { XmppDomain = Domain, Hostname = "127.0.0.1", Port = port, Password = secret, AutoInvoke = false };
            components.Add(component);
            return component;
        }

        /// <summary>Opens component and tells which event ended the handshake.</summary>
        private static string Open(Component.XmppComponent component)
        {
            // The handlers are attached before Open so that an event raised right after the
            // handshake is not missed. The label each handler passes to done is what the tests
            // compare.
            return Login.Await<string>(done =>
            {
                component.OnLogin += (s, e) => done("login");
                component.OnAuthError += (s, e) => done("auth error");
                component.OnStreamError += (s, e) => done("stream error");
                component.Open();
            });
        }

        [Fact]
        public void RightSecretLogsInAndWrongOneIsAnAuthError()
        {
            Assert.Equal("auth error", Open(NewComponent("wrong")));
            Assert.Equal("login", Open(NewComponent(Secret)));
        }

        [Fact]
        public void ASecondComponentForATakenDomainGetsAStreamErrorNotAnAuthError()
        {
            Assert.Equal("login", Open(NewComponent(Secret)));
            // Both components present the right secret for the same domain, so the second one's
            // failure can only come from the domain already being taken.
            Assert.Equal("stream error", Open(NewComponent(Secret)));
        }

        [Fact]
        public void ClientMessageAndIqReachTheComponentAndItsRepliesReachTheClient()
        {
            var component = NewComponent(Secret);
            Assert.Equal("login", Open(component));
            component.OnMessage += (s, e) => component.Send(new Component.Message
            {
                To = e.Message.From, From = e.Message.To, Type = MessageType.Chat, Body = "echo " + e.Message.Body
            });
            // Only a ping query earns a result; any other iq gets an error with the same id.
            // Swapping To and From sends the reply back to whoever asked.
            component.OnIq += (s, e) => component.Send(new Component.Iq
            {
                To = e.Iq.From, From = e.Iq.To, Id = e.Iq.Id, Type = e.Iq.Query is Matrix.Xmpp.Ping.Ping ? IqType.Result : IqType.Error
            });
            var alice = login.Open(login.Client("alice", "Secret1"));

            var reply = Login.Await<Message>(done =>
            {
                alice.OnMessage += (s, e) => done(e.Message);
                alice.Send(new Message { To = Domain, Type = MessageType.Chat, Body = "hi" });
            });
            Assert.Equal("echo hi", reply.Body);
            // The reply's From is the component domain because the handler copied the incoming To
            // into it.
            Assert.Equal(Domain, reply.From.ToString());

            var result = Login.Await<Iq>(done =>
            {
                var iq = new Iq { To = Domain, Type = IqType.Get };
                iq.GenerateId();
                iq.Add(new Matrix.Xmpp.Ping.Ping());
                alice.IqFilter.SendIq(iq, (s, e) => done(e.Iq));
            });
            Assert.Equal(IqType.Result, result.Type);
        }
    }
}
