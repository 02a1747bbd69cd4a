/*
 * Tests the custom action against a FreeDnsServer stub on a loopback port and a temporary folder
 * holding an empty FreeDNSUpdateService.exe, whose .config the action writes. xUnit builds a fresh
 * instance for each test, so the constructor sets everything up and Dispose stops the stub and
 * deletes the folder.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LoginCustomAction.Stubs;
using Xunit;

namespace LoginCustomAction.Tests
{
    public class LoginCustomActionTests : IDisposable
    {
        private readonly LoginCustomAction action = new LoginCustomAction { Context = new InstallContext() };
        private readonly string service = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "FreeDNSUpdateService.exe");
        private readonly FreeDnsServer server;

        public LoginCustomActionTests()
        {
            // Binding port 0 makes the OS choose a free port, which is read and released so the
            // stub can listen on it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            action.Context.Parameters["api"] = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/api/";
            port.Stop();
            // Alice's password is s3cret and she owns two hosts, in this order.
            server = new FreeDnsServer(action.Context.Parameters["api"], "alice s3cret alice.mooo.com alice.us.to");
            action.Context.Parameters["username"] = "alice";
            action.Context.Parameters["path"] = Directory.CreateDirectory(Path.GetDirectoryName(service)).FullName;
            // The action is pointed at this folder through the path parameter, and the tests read
            // the config that belongs to this executable.
            File.WriteAllText(service, "");
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(Path.GetDirectoryName(service), true);
        }

        [Fact]
        public void CalculateSHA1GivesUpperCaseHex()
        {
            // This is the SHA-1 of "abc", which checks the digest and its upper-case hex form
            // without dashes.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", action.CalculateSHA1("abc"));
        }

        [Fact]
        public void InstallWritesTheSettingsWithTheAccountsHosts()
        {
            action.Context.Parameters["password"] = "s3cret";
            action.Install(new Hashtable());
            // A second Install checks that a repeated install still ends with the same single
            // values.
            action.Install(new Hashtable());

            var settings = ConfigurationManager.OpenExeConfiguration(service).AppSettings.Settings;
            Assert.Equal("alice", settings["FreeDNSUserName"].Value);
            Assert.Equal("s3cret", settings["FreeDNSPassword"].Value);
            // The hosts are joined with ';' in the order of the account line.
            Assert.Equal("alice.mooo.com;alice.us.to", settings["Domains"].Value);
            // No parameter sets the interval, so 10 comes from the action itself.
            Assert.Equal("10", settings["MonitorizationInterval"].Value);
        }

        [Fact]
        public void InstallWithAWrongPasswordThrowsAndWritesNothing()
        {
            action.Context.Parameters["password"] = "wrong";

            var error = Assert.Throws<InstallException>(() => action.Install(new Hashtable()));
            Assert.Equal("ERROR: Could not authenticate into FreeDNS", error.Message);
            // A failed login must leave no config file behind.
            Assert.False(File.Exists(service + ".config"));
        }
    }
}
