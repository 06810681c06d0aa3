/*
 * Sends a file between two logged-in clients through FileTransferManager and checks the event
 * order, denial, abort, errors, and a close request from a third party. The constructor writes
 * 10000 seeded random bytes into a per-test temp folder and gives alice a block size of 4000. It
 * also stores bob's bound JID as the target. Dispose removes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Xunit;

namespace Matrix.Tests
{
    public class FileTransferTests : IDisposable
    {
        private readonly Login login = new Login();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ft-" + Guid.NewGuid().ToString("N"));
        private readonly string source, inbox;
        private readonly byte[] bytes = new byte[10000];
        private readonly XmppClient bobClient;
        private readonly FileTransferManager alice, bob;
        private Jid bobJid;

        public FileTransferTests()
        {
            Directory.CreateDirectory(folder);
            source = Path.Combine(folder, "photo.bin");
            inbox = Path.Combine(folder, "in");
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(source, bytes);
            // 10000 bytes in 4000-byte blocks go out as 4000, 4000 and 2000, which is where the
            // three progress events on each side come from.
            alice = new FileTransferManager { XmppClient = login.Open(login.Client("alice", "Secret1")), IbbBlocksize = 4000 };
            bobClient = login.Client("bob", "Secret2");
            bobClient.OnBind += (s, e) => bobJid = e.Jid;
            bob = new FileTransferManager { XmppClient = login.Open(bobClient) };
        }

        public void Dispose()
        {
            login.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SendsAFileOfSeveralBlocks()
        {
            var seen = new List<string>();
            FileTransferEventArgs offer = null;
            int sent = 0;
            var bobEnd = new ManualResetEvent(false);
            // Setting Accept and Directory inside OnFile accepts the offer at once, and the file
            // is written under its offered name in inbox.
            bob.OnFile += (s, e) => { seen.Add("file"); offer = e; e.Accept = true; e.Directory = inbox; };
            bob.OnStart += (s, e) => seen.Add("start");
            bob.OnProgress += (s, e) => seen.Add("progress");
            bob.OnEnd += (s, e) => { seen.Add("end"); bobEnd.Set(); };
            alice.OnProgress += (s, e) => sent++;
            string sid = null;
            var end = Login.Await<FileTransferEventArgs>(done => { alice.OnEnd += (s, e) => done(e); sid = alice.Send(bobJid, source, "a photo"); });

            // alice's OnEnd can come before bob finishes, so the test also waits for bob's own
            // OnEnd before reading the file.
            Assert.True(bobEnd.WaitOne(Login.Wait));
            Assert.Equal(new[] { "file", "start", "progress", "progress", "progress", "end" }, seen);
            Assert.Equal(new object[] { sid, "photo.bin", 10000L, "a photo", "alice" }, new object[] { offer.Sid, offer.Filename, offer.FileSize, offer.Description, offer.Jid.User });
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(inbox, "photo.bin")));
            Assert.Equal(sid, end.Sid);
            Assert.Equal(3, sent);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeniedOfferRaisesOnDeny(bool blocking)
        {
            // With Blocking on, OnFile sets nothing, so alice must be denied. With it off, the
            // offer stays open until DenyFile, and no denial may arrive within the first 300 ms.
            bob.Blocking = blocking;
            var denied = new ManualResetEvent(false);
            alice.OnDeny += (s, e) => denied.Set();
            string sid = null;
            var offer = Login.Await<FileTransferEventArgs>(done => { bob.OnFile += (s, e) => done(e); sid = alice.Send(bobJid, source, "a photo"); });
            Assert.Equal(sid, offer.Sid);
            if (!blocking)
            {
                Assert.False(denied.WaitOne(300));
                bob.DenyFile(offer);
            }
            Assert.True(denied.WaitOne(Login.Wait));
        }

        [Fact]
        public void AbortDuringATransferReachesBothEnds()
        {
            var bobAbort = new ManualResetEvent(false);
            bool ended = false, found = false;
            bob.OnFile += (s, e) => { e.Accept = true; e.Directory = inbox; };
            bob.OnAbort += (s, e) => bobAbort.Set();
            bob.OnEnd += (s, e) => ended = true;
            // The first progress callback aborts, so exactly one 4000-byte block has gone out; bob
            // must then see OnAbort but never OnEnd.
            alice.OnProgress += (s, e) => found = alice.Abort(e.Sid);
            var aborted = Login.Await<FileTransferEventArgs>(done => { alice.OnAbort += (s, e) => done(e); alice.Send(bobJid, source, null); });

            Assert.True(bobAbort.WaitOne(Login.Wait));
            Assert.Equal(4000, aborted.BytesTransmitted);
            Assert.True(found);
            Assert.False(ended);
            // Abort returns false for a sid it does not know.
            Assert.False(alice.Abort("unknown"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClosedConnectionOrUnwritableFolderRaisesOnError(bool close)
        {
            var code = close ? FileTransferErrorCode.StreamClosed : FileTransferErrorCode.FileOpenFailed;
            bob.Blocking = false;
            // Closing bob's client on his first progress event breaks the stream in the middle of
            // the transfer.
            if (close)
                bob.OnProgress += (s, e) => bobClient.Close();
            string sid = null;
            var offer = Login.Await<FileTransferEventArgs>(done => { bob.OnFile += (s, e) => done(e); sid = alice.Send(bobJid, source, null); });
            // In the other case the directory is the source file's path, a file and not a folder,
            // so opening the target must fail.
            offer.Directory = close ? inbox : source;
            var error = Login.Await<ExceptionEventArgs>(done => { bob.OnError += (s, e) => done(e); bob.AcceptFile(offer); });

            var ex = Assert.IsType<FileTransferException>(error.Exception);
            Assert.Equal(sid, ex.Sid);
            // The code is compared as the enum's integer value, and the Sid ties the error to this
            // transfer.
            Assert.Equal(EnumNameConverter.GetEnumIntValue(code), ex.Code);
        }

        [Fact]
        public void AnotherContactCannotCloseARunningTransfer()
        {
            var carol = login.Open(login.Client("carol", "Secret3"));
            Iq probe = null;
            bob.OnFile += (s, e) => { e.Accept = true; e.Directory = inbox; };
            alice.OnProgress += (s, e) =>
            {
                // Only the first progress event sends the probe, and SendIqSynchronous holds
                // alice's handler until carol has her answer.
                if (probe != null)
                    return;
                var iq = new Iq { To = bobJid, Type = IqType.Set, Query = new Matrix.Xmpp.IBB.Close { Sid = e.Sid } };
                iq.GenerateId();
                probe = carol.IqFilter.SendIqSynchronous(iq);
            };
            Login.Await<FileTransferEventArgs>(done => { bob.OnEnd += (s, e) => done(e); alice.Send(bobJid, source, null); });

            // carol's close for alice's sid is refused with item-not-found, and bob still receives
            // every byte.
            Assert.Equal(Matrix.Xmpp.Base.ErrorCondition.ItemNotFound, probe.Error.Condition);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(inbox, "photo.bin")));
        }
    }
}
