using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Matrix.Net
{
    using Matrix;
    using Matrix.Xml;
    using Matrix.Xmpp;
    using Matrix.Xmpp.Client;
    using Body = Matrix.Xmpp.Bosh.Body;

    public class BoshSocket : BaseSocket
    {
        #region << Private Fields >>
        private Stream stream;

        /// <summary>
        /// Die One Time Passwords
        /// </summary>
        private string[] arOTPs;

        /// <summary>
        /// Index für das aktuell zu verwendende One Time Password
        /// </summary>
        private int iCurrentKey;

        private long nRid;

        /// <summary>
        /// Der XmppStream mit des BoshSocket eigentlich aufgerufen wird
        /// </summary>
        private readonly XmppStream xmppStream;

        private bool bRestartSended;
        private bool bRestartStream;
        private string sSessionId;
        private bool bFirstRun;
        private bool bTerminateThreads;

        private int iInactivity;
        private int iPolling;

        /// <summary>
        /// Die Bearbeitungsqueue
        /// </summary>
        private readonly Queue<SocketEventArgs> queue;

        private bool bConnectionOpen;
        private int iSenderThreadInterval;
        private bool bConnected;
        private bool bStreamBinded;

        private BoshConnection oSender1;
        private BoshConnection oSender2;
        private BoshConnection oSenderToWorkWith;
        private System.Threading.Thread thSending;

        private bool bSecure;
        private bool bStreamNegotiated;
        private int iConcurrentRequests;
        #endregion

        /// <summary>
        /// The stream end tag as XmppStream sends it (SendEndStream sends the EndTag of the
        /// Client.Stream header), and the start of the header itself (SendStreamHeader sends its
        /// StartTag): both taken from the element, so they match whatever names it has.
        /// </summary>
        private static readonly string streamEndTag = new Stream().EndTag();
        private static readonly string streamStartTag = "<" + streamEndTag.Substring(2, streamEndTag.Length - 3) + " ";

        public BoshSocket(XmppStream xmppStream)
        {
            this.xmppStream = xmppStream;
            queue = new Queue<SocketEventArgs>();

            oSender1 = CreateConnection();
            oSender2 = CreateConnection();

            InitDefaults();
        }

        private BoshConnection CreateConnection()
        {
            var connection = new BoshConnection(this);
            connection.OnGetBody += Sender_OnGetBody;
            connection.OnBodySent += Sender_OnBodySent;
            connection.OnWebRequest += OnWebrequest;
            connection.OnFailure += Sender_OnFailure;
            connection.OnResponse += Receiver_OnResponse;
            connection.OnException += Receiver_OnException;
            return connection;
        }

        #region Properties

        #region << MinCountKeys >>
        /// <summary>
        /// Minimum Anzahl von OTP
        /// </summary>
        public int MinCountKeys { get; set; }
        #endregion

        #region << MaxCountKeys >>
        /// <summary>
        /// Maximale Anzahl von OTP
        /// </summary>
        public int MaxCountKeys { get; set; }
        #endregion

        #region << To >>
        public Jid To { get; set; }
        #endregion

        #region << Secure >>
        internal bool IsSecure()
        {
            return bSecure;
        }

        internal void SetSecure(bool secure)
        {
            bSecure = secure;
        }
        #endregion

        #region << StreamNegotiated >>
        internal bool IsStreamNegotiated()
        {
            return bStreamNegotiated;
        }

        internal void SetStreamNegotiated(bool negotiated)
        {
            bStreamNegotiated = negotiated;
        }
        #endregion

        #region << Wait >>
        /// <summary>
        /// Maximale Wartezeit auf XMPP-Antworten
        /// </summary>
        public int Wait { get; set; }
        #endregion

        #region << ConcurrentRequests >>
        internal int GetConcurrentRequests()
        {
            return iConcurrentRequests;
        }

        internal void SetConcurrentRequests(int count)
        {
            iConcurrentRequests = count;
        }
        #endregion

        #region << KeepAlive >>
        /// <summary>
        /// KeepAlive für Requests
        /// </summary>
        public bool KeepAlive { get; set; }
        #endregion

        #region << Hold >>
        public int Hold { get; set; }
        #endregion

        #region << MaxPause >>
        public int MaxPause { get; set; }
        #endregion

        #region << HttpVersion >>
        public Version HttpVersion { get; set; }
        #endregion

        #region << Connected >>
        public override bool Connected
        {
            get { return bConnected; }
        }
        #endregion

        #region << SenderThreadInterval >>
        /// <summary>
        /// Wartezeit für den SenderThread in ms
        /// </summary>
        public int SenderThreadInterval
        {
            get { return iSenderThreadInterval; }
            set { iSenderThreadInterval = value; }
        }
        #endregion

        #endregion


        /// <summary>
        /// RID an den aktuellen Stream zurückgeben
        /// </summary>
        internal long GetRid()
        {
            return nRid;
        }

        /// <summary>
        /// Liefert die aktuelle Session ID
        /// </summary>
        internal string GetSid()
        {
            return sSessionId;
        }

        /// <summary>
        /// Stellt den nächsten zu sendenden Body zusammen
        /// </summary>
        private void Sender_OnGetBody(object sender, BodyEventArgs e)
        {
            lock (queue)
            {
                // The queue lock is held while the next body is built, so a Send(XmppXElement)
                // running at the same time cannot enqueue halfway through the drain.
                BoshConnection oSender = sender as BoshConnection;

                // A retrying connection gets an empty session-creation body, with the start rid
                // as it is. The queue stays for the next body, so no stanza is reported sent
                // without being sent.
                if (oSender.GetRetrying())
                {
                    e.SetStanzaIds(new List<string>());
                    e.Body = GetEmptyBody();
                }
                else
                {
                    SocketEventArgs se = GetNextSocketEventArgs();
                    e.SetStanzaIds(se.GetStanzaIds());
                    e.Body = se.GetXmppElement() as Body;
                }
            }
        }

        /// <summary>
        /// Leitet die gesendeten Bodys an den XmppClient weiter und meldet die gesendeten Stanzas
        /// </summary>
        private void Sender_OnBodySent(object sender, BodyEventArgs e)
        {
            ((XmppClient) xmppStream).RaiseSendBody(sender, e);
            foreach (var s in e.GetStanzaIds())
            {
                var se = new SocketEventArgs();
                se.Id = s;
                FireOnSent(se);
            }
        }

        /// <summary>
        /// Reagiert auf Webrequests im BoshSocket und leitet diese an den XmppClienten weiter
        /// </summary>
        private void OnWebrequest(object sender, WebRequestEventArgs e)
        {
            xmppStream.ForwardWebRequest(this, e);
        }

        /// <summary>
        /// Verarbeitet fehlgeschlagene Sender (vlt mal nötig)
        /// </summary>
        private void Sender_OnFailure(object sender, EventArgs e)
        {
            lock (queue)
            {
            }
        }

        private void Receiver_OnResponse(object sender, BodyEventArgs e)
        {
            ((XmppClient) xmppStream).RaiseReceiveBody(sender, e);

            var body = e.Body;
            // Only the first response body carries the session parameters. bFirstRun also decides
            // later whether a stream header or a stream close is handled locally or sent as a real
            // request.
            if (!bFirstRun)
            {
                bFirstRun = true;

                // Anhand der erhaltenen Response werden die Session Parameter gespeichert
                sSessionId = body.Sid;
                iInactivity = body.Inactivity;
                iPolling = body.Polling;
                MaxPause = body.MaxPause;

                xmppStream.SetStreamActive(true);

                // A synthetic stream header is built from the session id and sent to the parser,
                // because the protocol over HTTP carries no real stream element. The same header
                // is reused on a stream restart.
                stream = new Stream { From = xmppStream.XmppDomain, Version = "1.0", Id = sSessionId };
                xmppStream.GetParser().RaiseStreamStart(stream);
            }

            foreach (XmppXElement data in body.Elements<XmppXElement>())
            {
                // Once the stream is negotiated, seeing the session result, or a bind result when
                // no session is required, sets bStreamBinded. That ends the send loop in
                // CheckForSending.
                if (IsStreamNegotiated() && data is Iq)
                {
                    var iq = data as Iq;
                    if (((XmppClient) xmppStream).IsSessionRequired())
                    {
                        if (iq.Type == IqType.Result && iq.Id == ((XmppClient) xmppStream).GetSessionIqId()) bStreamBinded = true;
                    }
                    else
                    {
                        if (iq.Query is Matrix.Xmpp.Bind.Bind) bStreamBinded = true;
                    }
                }

                xmppStream.GetParser().RaiseStreamElement(data);
            }

            // Wenn Bosh Terminate empfangen wird, dann schicken wir den Schlussstrom an XMPP
            if (body.Type == Matrix.Xmpp.Bosh.Type.Terminate)
            {
                bRestartStream = true;

                // The guard makes sure the parser gets the end of the stream only once, even if
                // more terminate bodies arrive.
                if (!bTerminateThreads)
                {
                    bTerminateThreads = true;
                    xmppStream.GetParser().RaiseStreamEnd();
                }
            }
        }

        /// <summary>
        /// Bei Fehlern reagieren
        /// </summary>
        private void Receiver_OnException(object sender, ExceptionEventArgs e)
        {
            BoshConnection oReceiver = sender as BoshConnection;
            // A failure while retrying is final: the error is reported and the socket disconnects
            // at once, without another attempt.
            if (oReceiver.GetRetrying())
            {
                bConnectionOpen = false;
                FireOnError(e.Exception);
                Disconnect();
                return;
            }

            var bosh = e.Exception as BoshException;

            // A recoverable error only causes a five-second wait while inactivity time is left.
            // After that, sending goes on in the loop.
            if (bosh != null && bosh.CanRecover)
            {
                FireOnError(bosh);

                // Auf Recoverable Errors einmalig reagieren
                if (GetSecondsLeft() > 0)
                {
                    //Der Versuch wird nach 5 Sekunden wiederholt
                    Pause(5000);
                    return;
                }
                else
                {
                    // Clearing bConnectionOpen stops the send loop, which then aborts any
                    // running requests.
                    bConnectionOpen = false;
                    // Wenn wir bereits Pausieren, dann schalten wir zumindest den Stream weg
                    if (xmppStream.StreamActive)
                    {
                        Disconnect();
                        return;
                    }
                }
            }
            else
            {
                bConnectionOpen = false;
                FireOnError(e.Exception);
                Disconnect();
            }
        }

        /// <summary>
        /// Neuen Sender holen
        /// </summary>
        private BoshConnection GetNewSender(BoshConnection oSender)
        {
            if (oSender == oSender1)
            {
                return oSender2;
            }
            return oSender1;
        }

        /// <summary>
        /// Auswählen, welcher Sender gerade frei ist
        /// </summary>
        private BoshConnection WhichSender()
        {
            if (!oSender1.GetRequestPending())
            {
                return oSender1;
            }
            if (!oSender2.GetRequestPending())
            {
                return oSender2;
            }
            // Null means both connections have a request pending. The send loop only calls this
            // after ruling out that case with CheckIsEqualBusy.
            return null;
        }

        /// <summary>
        /// Initialisiert Defaultproperties
        /// </summary>
        private void InitDefaults()
        {
            MinCountKeys = 1000;
            MaxCountKeys = 9999;
            Wait = 300;
            SetConcurrentRequests(2);
            HttpVersion = System.Net.HttpVersion.Version11;
            KeepAlive = false;
            Hold = 1;
            MaxPause = 0;
            // The send loop waits this long between its rounds; with 0 it would spin.
            SenderThreadInterval = 100;
            bStreamBinded = false;
        }

        /// <summary>
        /// Tatsächlicher Verbindungsaufbau.
        /// </summary>
        public override void Connect()
        {
            // The send loop of an earlier connection ends, and aborts that connection's open
            // requests, before this connection starts its own.
            if (thSending != null && thSending != System.Threading.Thread.CurrentThread)
            {
                bConnectionOpen = false;
                thSending.Join();
            }

            bConnected = true;
            bConnectionOpen = true;
            bFirstRun = false;
            bTerminateThreads = false;
            oSender1.SetTerminating(false);
            oSender2.SetTerminating(false);
            queue.Clear();

            Uri uri = xmppStream.Uri;
            oSender2.SetEndpointUri(uri);
            oSender1.SetEndpointUri(uri);

            FireOnConnect();

            // Thread that takes care about sending the queued data
            thSending = new System.Threading.Thread(CheckForSending) { Name = "Sending-Thread" };
            thSending.Start();
        }

        /// <summary>
        /// Überprüft, ob beide Sender gerade am Senden sind
        /// </summary>
        private bool CheckIsEqualBusy()
        {
            if (oSender1.GetRequestPending() && oSender2.GetRequestPending())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Überprüft, ob gerade ein Modul am Senden ist
        /// </summary>
        private bool CheckIsBusy()
        {
            if (oSender1.GetRequestPending() || oSender2.GetRequestPending())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Überprüft, ob gerade ein Sender auf eine Antwort wartet
        /// </summary>
        private bool CheckIsReading()
        {
            if (oSender1.GetReadPending())
            {
                return true;
            }
            return oSender2.GetReadPending();
        }

        /// <summary>
        /// Überprüft, ob kein Sender auf eine Antwort wartet
        /// </summary>
        private bool CheckIsFree()
        {
            return !CheckIsReading();
        }

        /// <summary>
        /// Überprüft, ob gerade ein Sender schreibt
        /// </summary>
        private bool CheckIsWriting()
        {
            if (oSender1.GetWritePending())
            {
                return true;
            }
            return oSender2.GetWritePending();
        }

        /// <summary>
        /// Überprüft, ob kein Sender mehr arbeitet.
        /// </summary>
        private bool CheckStop()
        {
            if (!oSender1.GetRequestPending() && !oSender2.GetRequestPending())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Überprüft, ob gesendet werden soll, solange die Verbindung besteht
        /// </summary>
        private void CheckForSending()
        {
            // The loop runs until the stream is bound, a terminate arrives, an error clears
            // bConnectionOpen, or a new connection replaces it. Kill is then called to abort any
            // request still open.
            while (!bStreamBinded && !bTerminateThreads && bConnectionOpen && thSending == System.Threading.Thread.CurrentThread)
            {
                bool bSendNow = false;

                // With both connections busy nothing is sent. Queued data waits for a free
                // connection, and an empty queue only starts a poll when no connection is waiting
                // for a reply.
                if (CheckIsEqualBusy())
                {
                    // Wenn beide Sender arbeiten, dann warten wir
                    bSendNow = false;
                }
                else if (queue.Count > 0)
                {
                    if (CheckIsWriting())
                    {
                        bSendNow = false;
                    }
                    else
                    {
                        bSendNow = true;
                    }
                }
                else if (CheckIsFree())
                {
                    bSendNow = true;
                }


                if (bSendNow)
                {
                    var oSender = WhichSender();
                    oSender.Send(false);
                }

                // This sleep sets how often the loop polls. A value of zero makes the loop spin
                // with no delay.
                Pause(iSenderThreadInterval);
            }


            // nachdem der Thread gestoppt wurde müssen die laufenden Requests abgebrochen werden.
            // A loop that a Connect from one of its own callbacks replaced leaves the new
            // connection's requests alone.
            if (thSending == System.Threading.Thread.CurrentThread)
                Kill();
        }

        /// <summary>
        /// Pausiert
        /// </summary>
        private void Pause(int iTimePause)
        {
            System.Threading.Thread.Sleep(iTimePause);
        }

        /// <summary>
        /// Bricht laufende Requests ab
        /// </summary>
        private void Kill()
        {
            // The aborted requests fail on purpose: their connections report nothing.
            oSender1.SetTerminating(true);
            oSender2.SetTerminating(true);

            if (oSender1.GetRequestPending() && oSender1.GetCurrentRequest() != null)
            {
                oSender1.GetCurrentRequest().Abort();
            }

            if (oSender2.GetRequestPending() && oSender2.GetCurrentRequest() != null)
            {
                oSender2.GetCurrentRequest().Abort();
            }
        }

        /// <summary>
        /// Trennt die Verbindung
        /// </summary>
        public override void Disconnect()
        {
            bConnected = false;
            bRestartSended = false;
            // Ends the send loop, which then aborts the open requests.
            bConnectionOpen = false;
            // A prebind ends with its connection, so the next Open negotiates a session of its
            // own and keeps sending after bind.
            SetStreamNegotiated(false);

            stream = null;


            FireOnDisconnect();
        }

        public override string Send(byte[] bData)
        {
              string sRequest = Encoding.UTF8.GetString(bData, 0, bData.Length);
              var se = new SocketEventArgs { Id = Guid.NewGuid().ToString() };
              // A stream header opens the session only the first time. After that it only flags a
              // restart for the next body and sends the stored header to the parser again.
              if (sRequest.StartsWith(streamStartTag))
              {
                    if (!bFirstRun)
                    {
                        // das wird nur am Anfang geschickt
                        ConnectToServer();
                    }
                    else
                    {
                        // sonst muss der Stream neu gestartet werden
                        bRestartSended = true;
                        xmppStream.GetParser().RaiseStreamStart(stream);
                    }
                }
                else 
                {
                    // Stream wird geschlossen
                    if (sRequest.Trim().Equals(streamEndTag))
                    {
                        // A stream close before the first response is not sent at all, and null is
                        // returned instead of an id.
                        if (bFirstRun)
                        {
                            se.SetXmppElement(new TerminateMarker());
                            lock (queue)
                                queue.Enqueue(se);

                            bRestartStream = true;
                        }
                        else
                        {
                            return null;   
                        }
                        
                    }
                    else if (sRequest == @" ") // Keep Alive
                    {
                        se.SetXmppElement(new NoOpElement());
                        lock (queue)
                            queue.Enqueue(se);
                    }
                }
                return se.Id;
            }

        /// <summary>
        /// Überschreibung der Send-Methode
        /// </summary>
        public override string Send(XmppXElement el)
        {
            if (el == null)
                return null;

            var se = new SocketEventArgs {Id = Guid.NewGuid().ToString()};
            se.SetXmppElement(el);

            lock (queue)
            {
                queue.Enqueue(se);

                return se.Id;
            }
        }

        /// <summary>
        /// Startet die Komprimierung
        /// </summary>
        public override void StartCompression()
        {
        }

        /// <summary>
        /// Startet StartTLS
        /// </summary>
        public override bool StartTls()
        {
            throw new NotSupportedException();

        }

        /// <summary>
        /// Startet StartTLS als Server
        /// </summary>
        public override bool StartTlsAsServer(System.Security.Cryptography.X509Certificates.X509Certificate serverCertificate)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Setzt den Stream zurück.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Fordert neue Sitzung an, finaler Schritt zum Aufruf der Übergabe kompletter XMPP-Stanzas
        /// </summary>
        private void ConnectToServer()
        {
            var e = new BoshSessionRequestEventArgs();

            e.Wait = Wait;
            // The keys are used only if the stream is not yet negotiated. The listener may change
            // both Wait and Secure before they are read back.
            e.Secure = !IsStreamNegotiated();
            xmppStream.ForwardBoshSessionRequest(this, e);
            Wait = e.Wait;
            SetSecure(e.Secure);
            bStreamBinded = false;

            bRestartStream = false;

            if (IsSecure())
            {
                InitKeys();
            }

            // The rid is set after the keys are built and before the first send. Each following
            // body goes through GetNextSocketEventArgs, which increases it.
            nRid = GetRandomRid();

            oSenderToWorkWith = oSender1;
            
            oSender1.Send(true);
        }

        /// <summary>
        /// Liefert einen leerern Body
        /// </summary>
        private Body GetEmptyBody()
        {
            var body = new Body();
            body.DeclareXmppPrefix();
            body.DeclareStreamPrefix();

            body.Version = "1.6";
            body.XmppVersion = "1.0";
            body.Hold = Hold;
            body.Wait = Wait;
            body.Rid = nRid;
            body.Polling = 0;
            body.To = new Jid(xmppStream.XmppDomain);

            // The session-creation body announces only the top of the key chain as NewKey; it
            // carries no Key.
            if (IsSecure())
            {
                body.Secure = true;
                body.NewKey = arOTPs[iCurrentKey];
            }

            return body;
        }


        private SocketEventArgs GetNextSocketEventArgs()
        {
            var se = new SocketEventArgs();
            lock (queue)
            {
                // The rid is increased once for every body built here, whether or not the queue
                // held stanzas. Every request therefore gets a strictly rising number, and the
                // first body after the session request carries the random start rid plus 1.
                nRid++;

                var body = new Body();
                body.DeclareXmppPrefix();
                body.DeclareStreamPrefix();

                body.Rid = nRid;

                if (IsSecure())
                {
                    // Keys are used from the end of the chain backwards: each key is the hash of
                    // the one before it, so the server can check a key by hashing it and comparing
                    // with the last one it received. The index is moved before reading, so the top
                    // entry set by InitKeys is never sent as Key; it only goes out as NewKey.
                    iCurrentKey--;
                    body.Key = arOTPs[iCurrentKey];

                    // When the index reaches zero the chain is used up. A fresh chain is built,
                    // and its top entry is sent as NewKey in the same body that carries the last
                    // old key, so the sequence never breaks.
                    if (iCurrentKey == 0)
                    {
                        InitKeys();
                        body.NewKey = arOTPs[iCurrentKey];
                    }
                }

                body.Sid = sSessionId;
                body.To = new Jid(xmppStream.XmppDomain);

                // The restart flag is cleared as soon as it has been written, so only the next
                // body asks the server to restart the stream.
                if (bRestartSended)
                {
                    body.XmppRestart = true;
                    bRestartSended = false;
                }

                // Everything queued so far is drained into this single body. An empty queue still
                // gives a valid body, which serves as an empty poll.
                if (queue.Count > 0)
                {
                    while (queue.Count > 0)
                    {
                        SocketEventArgs queued = queue.Dequeue();

                        // The terminate and no-op markers only shape the body and are never added
                        // to it. Their ids are not recorded, so they never trigger an OnSent
                        // event.
                        if (queued.GetXmppElement() is TerminateMarker)
                        {
                            body.Type = Matrix.Xmpp.Bosh.Type.Terminate;
                        }
                        else if (!(queued.GetXmppElement() is NoOpElement))
                        {
                            body.Add(queued.GetXmppElement());
                            se.GetStanzaIds().Add(queued.Id);
                        }
                    }
                }

                se.SetXmppElement(body);
                return se;
            }
        }

        /// <summary>
        /// Liefert einen Zufälligen Wert für Rid
        /// </summary>
        private long GetRandomRid()
        {
            var rng = new RNGCryptoServiceProvider();
            var bytes = new byte[4];
            rng.GetBytes(bytes);
            // Masking with Int32.MaxValue clears the sign bit, so the value lies in 0..2147483647
            // and the modulo below never sees a negative number.
            int value = BitConverter.ToInt32(bytes, 0) & Int32.MaxValue;
            // The result lies in 1..2147483646, so the first rid is never zero. With raw bytes
            // that give 0 the rid is 1; with 2147483646 it is also 1, since 2147483646 %
            // 2147483646 = 0.
            return value % (Int32.MaxValue - 1) + 1;
        }

        /// <summary>
        /// Initialisiert die One Time Passwords
        /// </summary>
        private void InitKeys()
        {
            // Random.Next excludes the upper bound, so with the defaults 1000 and 9999 the chain
            // length falls in 1000..9998.
            int iCount = GetRandomKeyNumber(MinCountKeys, MaxCountKeys);

            arOTPs = new string[iCount];

            string sSeed = GetRandomString();

            // Each entry is the SHA-1 hex of the entry before it; the first is the hash of the
            // random seed. Building the chain in this order is what lets the keys be checked one
            // by one when they are sent in reverse.
            for (int i = 0; i < iCount; i++)
            {
                arOTPs[i] = Matrix.Util.Hash.Sha1HashHex(sSeed);
                sSeed = arOTPs[i];
            }

            // The key pointer starts at the last and most hashed entry. With iCount = 1500 the
            // pointer starts at 1499; GetEmptyBody announces arOTPs[1499], and the next bodies
            // send 1498, 1497 and so on down to 0.
            iCurrentKey = iCount - 1;
        }

        /// <summary>
        /// Liefert eine zufällige Schlüsselanzahl
        /// </summary>
        private int GetRandomKeyNumber(int min, int max)
        {
            var r = new Random();
            return r.Next(min, max);
        }

        /// <summary>
        /// Liefert einen zufälligen Startwert für die One Time Passwords
        /// </summary>
        private string GetRandomString()
        {
            var rng = new RNGCryptoServiceProvider();
            var nByte = new byte[10];
            rng.GetBytes(nByte);
            return Matrix.Util.Hash.HexToString(nByte);
        }

        private DateTime GetLastWriteTime()
        {
            return oSender1.GetLastWriteTime() > oSender2.GetLastWriteTime() ? oSender1.GetLastWriteTime() : oSender2.GetLastWriteTime();
        }

        /// <summary>
        /// Liefert die verbleibende Zeit bis zum Inactivity-Timeout in Sekunden
        /// </summary>
        private int GetSecondsLeft()
        {
            // Inactivity is counted from the most recent write on either connection. The result is
            // negative once that time has run out.
            var ts = DateTime.Now - GetLastWriteTime();
            return iInactivity - (int) ts.TotalSeconds;
        }
    }
}
