/*
 * Runs as an installer custom action that takes username, password, api and path from the
 * installer parameters. It asks the dynamic DNS API for the account's hosts, identifying the
 * account by a SHA-1 of the credentials. On an authentication error it aborts the install with an
 * InstallException; otherwise it replaces the appSettings of the configuration beside
 * FreeDNSUpdateService.exe with the credentials, fixed defaults and the fetched host list.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Configuration;

namespace LoginCustomAction
{
    /// <summary>
    /// RunInstaller(true) marks this class as one that installer tooling should find and run.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class LoginCustomAction : Installer
    {
        public LoginCustomAction()
        {
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            string username = Context.Parameters["username"];
            string password = Context.Parameters["password"];
            string hashed = CalculateSHA1(username + "|" + password);
            string api = Context.Parameters["api"] ?? "https://freedns.afraid.org/api/";
            // OR-ing keeps any protocols already enabled and adds TLS 1.2 for the HTTPS request.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var client = new WebClient();
            var response = Encoding.UTF8.GetString(client.DownloadData(api + "?action=getdyndns&sha=" + hashed + "&style=xml"));

            // Only this text marks a failed login; any other reply that is not XML makes LoadXml
            // throw, which also fails the install.
            if (response.Trim().Contains("ERROR: Could not authenticate"))
            {
                throw new InstallException("ERROR: Could not authenticate into FreeDNS");
            }
            else
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(response);

                string path = Context.Parameters["path"];
                                     
                string freeDNSUpdateConfigFilename = Path.Combine(path, "FreeDNSUpdateService.exe");
                var freeDnsUpdateConfigFile =ConfigurationManager.OpenExeConfiguration(freeDNSUpdateConfigFilename);
                               
                // Clearing first means every key below is written fresh and any earlier settings
                // are dropped.
                freeDnsUpdateConfigFile.AppSettings.Settings.Clear();
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("FreeDNSUserName", username);
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("FreeDNSPassword", password);
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("MonitorizationInterval", "10");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("CreateLogFiles", "true");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("HistoryLogDays", "10");
                
                string domainStore = string.Empty;
                // Each host element's text is joined with ';', so hosts a and b give "a;b;",
                // trimmed to "a;b"; with no hosts, Domains is empty.
                foreach (XmlNode row in xml.SelectNodes("xml/item/host"))
                {
                    domainStore = domainStore + row.InnerText + ";";
                }
                string trimmedDomainStore = domainStore.TrimEnd(';');
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("Domains", trimmedDomainStore);

                freeDnsUpdateConfigFile.AppSettings.Settings.Add("smtpHost", "127.0.0.1");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("smtpPort", "25");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("smtpSSL", "false");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("smtpSSLUser", "");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("smtpSSLPassword", "");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("smtpTo", "example@gmail.com");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("NotifyIPChanged", "false");
                freeDnsUpdateConfigFile.AppSettings.Settings.Add("NotifyError", "false");

                // Nothing reaches the file on disk until Save is called.
                freeDnsUpdateConfigFile.Save();
            }
        }

        /// <summary>
        /// Returns the SHA-1 of the UTF-8 text as 40 uppercase hex characters: BitConverter gives
        /// "AB-CD-…" and the dashes are removed.
        /// </summary>
        public string CalculateSHA1(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var cryptoTransformSHA1 =
                 new SHA1CryptoServiceProvider();
            string hash =
                BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
            return hash;
        }
    }
}
