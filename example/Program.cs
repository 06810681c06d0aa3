/*
 * Two events link the client's callbacks to the main thread: the roster's end sets bound, while a
 * failed login, an error or a close sets closed. Main waits on these events at each stage, so a
 * failure ends the program early instead of waiting out the full timeouts.
 */
using System;
using System.Threading;
using Matrix;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;

// Logs in, prints the bound Jid and the roster, sends a message, prints the messages that arrive
// for half a minute, then closes.
// Usage: Example <host> <port> <domain> <user> <password> [<to-jid> <text>]
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 5)
        {
            Console.WriteLine("usage: Example <host> <port> <domain> <user> <password> [<to-jid> <text>]");
            return 2;
        }

        var bound = new ManualResetEvent(false);
        var closed = new ManualResetEvent(false);
        var client = new XmppClient(args[3], args[2], args[4])
        {
            Hostname = args[0],
            Port = int.Parse(args[1]),
            ResolveSrvRecords = false,
            StartTls = false
        };
        client.OnBind += (s, e) => Console.WriteLine("bound as " + e.Jid);
        client.OnRosterItem += (s, e) => Console.WriteLine("roster: " + e.RosterItem.Jid);
        client.OnRosterEnd += (s, e) => bound.Set();
        client.OnMessage += (s, e) => Console.WriteLine("message from " + e.Message.From + ": " + e.Message.Body);
        client.OnAuthError += (s, e) => { Console.WriteLine("login failed"); closed.Set(); };
        client.OnError += (s, e) => { Console.WriteLine("error: " + e.Exception.Message); closed.Set(); };
        client.OnClose += (s, e) => closed.Set();

        client.Open();
        // WaitAny returns 0 only if bound is set first; closed (index 1) or the 30-second timeout
        // both give exit code 1.
        if (WaitHandle.WaitAny(new WaitHandle[] { bound, closed }, 30000) != 0)
            return 1;

        // A message is sent only when both the recipient and the text are given.
        if (args.Length >= 7)
            client.Send(new Message { To = args[5], Type = MessageType.Chat, Body = args[6] });

        Thread.Sleep(30000);
        client.Close();
        // Waits at most 5 seconds for OnClose; the exit code is 0 either way.
        closed.WaitOne(5000);
        return 0;
    }
}
