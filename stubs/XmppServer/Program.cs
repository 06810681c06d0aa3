// The stand-in XMPP server for the library's tests and example: its command line.
//   XmppServer <port> <domain> [user:password ...] [--users FILE] [--token T] [--token-user U] [--bosh PORT] [--component PORT SECRET] [--verbose]
// FILE holds one user:password a line (blank lines and lines starting with # are skipped).
// --bosh also starts the BOSH endpoint on http://127.0.0.1:PORT/ (its bound port is on standard error).
// --component also starts the component port on 127.0.0.1:PORT for components whose handshake
// proves SECRET (its bound port is on standard error).
// Port 0 takes a free port. The bound port is printed alone on the first line of standard output;
// the server runs until Enter is pressed or it is killed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Matrix.Stubs
{
    internal static class Program
    {
        private const string Usage =
            "usage: XmppServer <port> <domain> [user:password ...] [--users FILE] [--token T] [--token-user U] [--bosh PORT] [--component PORT SECRET] [--verbose]";

        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string domain = args[1];
            var accounts = new Dictionary<string, string>();
            var order = new List<string>();
            string token = null, tokenUser = null;
            bool verbose = false;
            int boshPort = -1, componentPort = -1;
            string secret = null;
            try
            {
                for (int i = 2; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--token": token = args[++i]; break;
                        case "--token-user": tokenUser = args[++i]; break;
                        case "--verbose": verbose = true; break;
                        case "--bosh": boshPort = int.Parse(args[++i], NumberStyles.None, CultureInfo.InvariantCulture); break;
                        case "--component":
                            componentPort = int.Parse(args[++i], NumberStyles.None, CultureInfo.InvariantCulture);
                            secret = args[++i];
                            break;
                        case "--users":
                            foreach (string line in File.ReadAllLines(args[++i]))
                                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                                    AddAccount(line.Trim(), accounts, order);
                            break;
                        default: AddAccount(args[i], accounts, order); break;
                    }
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is IOException)
            {
                Console.Error.WriteLine(ex is IndexOutOfRangeException ? Usage : ex.Message);
                return 2;
            }

            var server = new XmppServer(domain, accounts, token);
            if (order.Count > 0)
                server.TokenUser = order[0];
            if (tokenUser != null)
                server.TokenUser = tokenUser;
            if (verbose)
                server.Log = Console.Out;
            server.Start(port);
            Console.WriteLine(server.Port.ToString(CultureInfo.InvariantCulture));
            Console.Error.WriteLine("XmppServer for " + server.Domain + " listening on 127.0.0.1:" + server.Port
                + " (" + accounts.Count + " accounts); Enter stops it.");
            if (boshPort >= 0)
                Console.Error.WriteLine("BOSH on http://127.0.0.1:" + server.StartBosh(boshPort) + "/");
            if (componentPort >= 0)
                Console.Error.WriteLine("Components on 127.0.0.1:" + server.StartComponents(componentPort, secret));
            if (Console.In.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite); // no console: run until killed
            server.Stop();
            return 0;
        }

        private static void AddAccount(string text, Dictionary<string, string> accounts, List<string> order)
        {
            int colon = text.IndexOf(':');
            if (colon <= 0)
                throw new FormatException("not user:password: " + text);
            string user = text.Substring(0, colon);
            accounts[user] = text.Substring(colon + 1);
            order.Add(user);
        }
    }
}
