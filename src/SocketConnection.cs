/*
 * Carries a SOCKS5 bytestream over TCP in either role. StartListening accepts one peer and answers
 * its greeting and connect request, while TryConnect dials out, sends both itself and blocks up to
 * five seconds for the outcome. Each async callback starts the next step and all share one socket
 * and one 1024-byte buffer. The connect request's domain-name field must equal GetDestinationHash
 * on both ends, so the secret and both Jids must be set first, with the same Jids in the same
 * slots on each side. After the handshake OnConnect fires and a receive loop feeds FireOnReceive.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Matrix;
using Matrix.Net;
using Matrix.Util;

internal sealed class SocketConnection : BaseSocket
{
    private Socket socket;
    /// <summary>
    /// Every receive writes from offset 0, so received data must be consumed inside FireOnReceive
    /// before the next BeginRead overwrites it.
    /// </summary>
    private byte[] buffer;
    private bool isConnected;

    public SocketConnection()
    {
    }

    private string sessionSecret;
    public string GetSessionSecret()
    {
        return this.sessionSecret;
    }

    public void SetSessionSecret(string value)
    {
        this.sessionSecret = value;
    }

    private Jid localJid;
    public Jid GetLocalJid()
    {
        return this.localJid;
    }

    public void SetLocalJid(Jid jid)
    {
        this.localJid = jid;
    }

    private Jid remoteJid;
    public Jid GetRemoteJid()
    {
        return this.remoteJid;
    }

    public void SetRemoteJid(Jid jid)
    {
        this.remoteJid = jid;
    }

    private object syncRoot = new object();
    /// <summary>
    /// Set by the dialing handshake when it ends either way; TryConnect waits on it.
    /// </summary>
    private ManualResetEvent connectDone = new ManualResetEvent(false);

    public Socket GetSocket()
    {
        return this.socket;
    }

    private string GetDestinationHash()
    {
        // The three parts are joined with no separator; the listener compares the result
        // case-insensitively with what the peer sent.
        return Hash.Sha1HashHex(this.sessionSecret + (string)this.localJid + (string)this.remoteJid);
    }

    public bool IsEncrypted()
    {
        return false;
    }

    public override bool SupportsStartTls
    {
        get { return false; }
    }

    public override bool Connected
    {
        get { return isConnected; }
    }

    public void StartListening(int port)
    {
        IPEndPoint ipendPoint = new IPEndPoint(IPAddress.Any, port);
        Socket listener = new Socket(ipendPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            listener.Bind(ipendPoint);
            // With one BeginAccept, only a single peer is ever accepted.
            listener.Listen(0);
            listener.BeginAccept(new AsyncCallback(OnAccept), listener);
        }
        catch (Exception)
        {
            // The caller learns that nothing listens, and the port is not held.
            listener.Close();
            throw;
        }
    }

    protected void OnAccept(IAsyncResult result)
    {
        Socket listener = (Socket)result.AsyncState;
        this.socket = listener.EndAccept(result);
        // The listener closes after the first peer, freeing the port.
        listener.Close();
        this.buffer = new byte[1024];
        this.socket.BeginReceive(this.buffer, 0, 1024, SocketFlags.None, new AsyncCallback(OnGreetingReceived), null);
    }

    private void OnGreetingReceived(IAsyncResult result)
    {
        try
        {
            this.socket.EndReceive(result);
            // A SOCKS5 greeting is version 5, a method count, then that many method bytes.
            if (this.buffer[0] != 5)
                throw new Exception(StringLookup.smethod_1(674360290));

            int methodCount = this.buffer[1];
            Dictionary<int, int> methods = new Dictionary<int, int>();
            for (int i = 2; i < methodCount + 2; i++)
                methods.Add(this.buffer[i], this.buffer[i]);

            byte[] array = new byte[2];
            array[0] = 5;
            // Only method 0, no authentication, is accepted; 0xFF tells the peer no offered method
            // fits.
            if (methods.ContainsKey(0))
                array[1] = 0;
            else
                array[1] = byte.MaxValue;

            this.socket.BeginSend(array, 0, array.Length, SocketFlags.None, new AsyncCallback(OnGreetingReplySent), null);
        }
        catch (Exception)
        {
            // A peer that speaks no bytestream, or another session, is dropped.
            Disconnect();
        }
    }

    private void OnGreetingReplySent(IAsyncResult result)
    {
        try
        {
            this.socket.EndSend(result);
            this.socket.BeginReceive(this.buffer, 0, 1024, SocketFlags.None, new AsyncCallback(OnConnectRequestReceived), null);
        }
        catch (Exception) { }
    }

    private void OnConnectRequestReceived(IAsyncResult result)
    {
        try
        {
            this.socket.EndReceive(result);
            if (this.buffer[0] != 5)
                throw new Exception(StringLookup.smethod_1(674360290));

            // The request must be command 1 (CONNECT), reserved byte 0 and address type 3 (domain
            // name).
            if (this.buffer[1] != 1)
                throw new Exception(string.Empty);

            if (this.buffer[2] != 0)
                throw new Exception(string.Empty);

            if (this.buffer[3] != 3)
                throw new Exception(string.Empty);

            // The address is a length byte and that many ASCII characters; the two port bytes
            // after it are not read.
            int hashLength = this.buffer[4];
            string requestedHash = Encoding.ASCII.GetString(this.buffer, 5, hashLength);
            string expectedHash = this.GetDestinationHash();
            if (string.Compare(requestedHash, expectedHash, true) != 0)
                throw new Exception(StringLookup.smethod_1(674360200));

            // The reply echoes the address with status 0 and port 0, so a 40-character hash gives
            // 5 + 40 + 2 = 47 bytes.
            byte[] array = new byte[7 + hashLength];
            array[0] = 5;
            array[1] = 0;
            array[2] = 0;
            array[3] = 3;
            array[4] = (byte)hashLength;
            Encoding.ASCII.GetBytes(requestedHash, 0, hashLength, array, 5);
            array[5 + hashLength] = 0;
            array[6 + hashLength] = 0;
            this.socket.BeginSend(array, 0, array.Length, SocketFlags.None, new AsyncCallback(OnConnectReplySent), null);
        }
        catch (Exception)
        {
            // A peer that speaks no bytestream, or another session, is dropped.
            Disconnect();
        }
    }

    private void OnConnectReplySent(IAsyncResult result)
    {
        try
        {
            this.socket.EndSend(result);
            // Set before OnConnect fires so handlers already see Connected as true.
            isConnected = true;
            this.FireOnConnect();
            this.BeginRead();
        }
        catch (Exception) { }
    }

    public void SendFile(string fileName)
    {
        this.socket.BeginSendFile(fileName, new AsyncCallback(OnSendFileCompleted), null);
    }

    private void OnSendFileCompleted(IAsyncResult result)
    {
        try
        {
            this.socket.EndSendFile(result);
        }
        catch (Exception ex)
        {
            this.FireOnError(ex);
        }
    }

    public bool TryConnect()
    {
        connectDone.Reset();
        isConnected = false;
        // This is the base class's Connect, not the override below that throws.
        base.Connect();
        this.buffer = new byte[1024];
        isConnected = false;
        IPHostEntry ipHostEntry = Dns.Resolve(this.Hostname);
        // Only the first resolved address is tried, and always on an IPv4 socket.
        IPAddress address = ipHostEntry.AddressList[0];
        IPEndPoint ipendPoint = new IPEndPoint(address, this.Port);
        this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        this.socket.BeginConnect(ipendPoint, new AsyncCallback(OnConnected), null);

        // A failed TCP connect is swallowed in OnConnected and never sets the event, so that case
        // also waits the full 5000 ms and returns false.
        if (connectDone.WaitOne(5000, false))
            return (isConnected);
        this.socket.Close();
        this.socket = null;
        return false;
    }

    public override void Connect()
    {
        // Outgoing connections go only through TryConnect, which reports success as a bool.
        throw new NotSupportedException(string.Empty);
    }

    private void SendGreeting()
    {
        // The greeting offers one method, 0, no authentication.
        byte[] array = new byte[3];
        array[0] = 5;
        array[1] = 1;
        array[2] = 0;
        this.socket.BeginSend(array, 0, array.Length, SocketFlags.None, new AsyncCallback(OnGreetingSent), null);
    }

    private void OnGreetingSent(IAsyncResult result)
    {
        try
        {
            this.socket.EndSend(result);
        }
        catch (Exception) { }
        this.socket.BeginReceive(this.buffer, 0, this.buffer.Length, SocketFlags.None, new AsyncCallback(OnGreetingReplyReceived), null);
    }

    private void OnGreetingReplyReceived(IAsyncResult result)
    {
        try
        {
            int received = this.socket.EndReceive(result);
            // A greeting reply is exactly two bytes: version and chosen method.
            if (received != 2)
                throw new Exception(StringLookup.smethod_1(674360246));

            if (this.buffer[1] == byte.MaxValue)
            {
                this.socket.Close();
                throw new Exception(StringLookup.smethod_1(674360135));
            }
            else
            {
                this.SendConnectRequest();
            }
        }
        catch (Exception)
        {
            // The connect failed: TryConnect returns false at once.
            this.socket.Close();
            connectDone.Set();
        }
    }

    private void SendConnectRequest()
    {
        string hash = this.GetDestinationHash();
        int length = hash.Length;
        // Same layout OnConnectRequestReceived expects, with both port bytes zero.
        byte[] array = new byte[7 + length];
        array[0] = 5;
        array[1] = 1;
        array[2] = 0;
        array[3] = 3;
        array[4] = (byte)length;
        Encoding.ASCII.GetBytes(hash, 0, length, array, 5);
        array[5 + length] = 0;
        array[6 + length] = 0;
        this.socket.BeginSend(array, 0, array.Length, SocketFlags.None, new AsyncCallback(OnConnectRequestSent), null);
    }

    private void OnConnectRequestSent(IAsyncResult result)
    {
        try
        {
            this.socket.EndSend(result);
        }
        catch (Exception) { }
        this.socket.BeginReceive(this.buffer, 0, this.buffer.Length, SocketFlags.None, new AsyncCallback(OnConnectReplyReceived), null);
    }

    private void OnConnectReplyReceived(IAsyncResult result)
    {
        lock (this.syncRoot)
        {
            // The reply's second byte is its status, 0 for success.
            isConnected = this.socket.EndReceive(result) > 1 && this.buffer[1] == 0;
            // Released before the OnConnect handlers run, so TryConnect can return while they are
            // still running.
            connectDone.Set();
            if (!isConnected)
            {
                this.socket.Close();
                return;
            }
            this.FireOnConnect();
            this.BeginRead();
        }
    }

    private void OnConnected(IAsyncResult result)
    {
        try
        {
            this.socket.EndConnect(result);
            this.SendGreeting();
        }
        catch (Exception) { }
    }

    public override void Disconnect()
    {
        base.Disconnect();
        // With no socket, OnDisconnect is not raised.
        if (this.socket == null)
            return;
        try
        {
            this.socket.Shutdown(SocketShutdown.Both);
        }
        catch
        {
            // Ignore
        }

        try
        {
            this.socket.Close();
        }
        catch
        {
            // Ignore
        }

        isConnected = false;
        this.FireOnDisconnect();
    }

    public override string Send(byte[] bData)
    {
        FireOnSend(bData, 0, bData.Length);
        this.socket.BeginSend(bData, 0, bData.Length, SocketFlags.None, new AsyncCallback(OnSendCompleted), null);
        // The send runs asynchronously and its errors are ignored in OnSendCompleted, so the
        // result is always null.
        return null;
    }

    private void OnSendCompleted(IAsyncResult result)
    {
        try
        {
            this.socket.EndSend(result);
        }
        catch
        {
            // Ignore
        }
    }

    private void BeginRead()
    {
        this.socket.BeginReceive(this.buffer, 0, 1024, SocketFlags.None, new AsyncCallback(OnReceive), null);
    }

    private void OnReceive(IAsyncResult result)
    {
        int count = 0;

        try
        {
            int num = this.socket.EndReceive(result);
            // Zero bytes means the peer closed the connection.
            if (num > 0)
                count = num;
            else
            {
                Disconnect();
                return;
            }

            this.FireOnReceive(this.buffer, 0, count);
            // A receive handler may have disconnected; reading then stops.
            if (!Connected)
                return;
            this.BeginRead();
        }
        catch (ObjectDisposedException) { }
        catch (System.IO.IOException)
        {
            Disconnect();
        }
        catch (SocketException)
        {
            Disconnect();
        }
    }
}
