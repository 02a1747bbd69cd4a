// Stand-in for the FreeDNS API: answers getdyndns for accounts given as lines "username password host ...".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LoginCustomAction.Stubs
{
    /// <summary>
    /// Answers every request with an XML host list for the account whose SHA-1 of
    /// "username|password" matches the sha query, or with an error text.
    /// </summary>
    public class FreeDnsServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string[][] accounts;

        public FreeDnsServer(string prefix, params string[] accountLines)
        {
            accounts = accountLines.Select(line => line.Split(' ')).ToArray();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        public static void Main(string[] args)
        {
            new FreeDnsServer(args[0], File.ReadAllLines(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve(IAsyncResult request)
        {
            try
            {
                var context = listener.EndGetContext(request);
                listener.BeginGetContext(Serve, null);
                string[] account = accounts.FirstOrDefault(fields => context.Request.QueryString["sha"]?.ToUpper()
                    == BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(fields[0] + "|" + fields[1]))).Replace("-", ""));
                context.Response.Close(Encoding.UTF8.GetBytes(account == null ? "ERROR: Could not authenticate." : "<?xml version=\"1.0\"?><xml>"
                    + string.Concat(account.Skip(2).Select(host => "<item><host>" + host + "</host></item>")) + "</xml>"), true);
            }
            catch (HttpListenerException)
            {
            }
        }
    }
}
