/*
 * Turns a user-entered FTP location into "address:port/path", using the first address that DNS
 * returns for the host. When a user name is given, it also tries a directory listing to check the
 * login. A host that does not resolve shows a message box and yields null, while a failed listing
 * throws to the caller.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace CD2WebAudio3Lib
{
    public class resolve_ftp
    {
        public static string Resolve_FTP_Address(string pHostNameAndPath, string pUserName, string pPassword, String pPort)
        {
            IPHostEntry hostEntry;
            string HostNameAndPath;
            String returnAddress = string.Empty;

            // An empty port means the standard FTP port 21.
            if (pPort == "")
                pPort = "21";

            if (pHostNameAndPath.ToLower().StartsWith(@"ftp://"))
                HostNameAndPath = pHostNameAndPath.Substring(6);
            else
                HostNameAndPath = pHostNameAndPath;

            String path = string.Empty;
            int pathStart = HostNameAndPath.IndexOf('/');
            if (pathStart > 0)
            {
                path = HostNameAndPath.Substring(pathStart);
                HostNameAndPath = HostNameAndPath.Substring(0, pathStart);
            }

            try
            {
                // Only the first address in the DNS answer is used.
                hostEntry = Dns.GetHostEntry(HostNameAndPath);
                returnAddress = new UriBuilder("ftp", hostEntry.AddressList[0].ToString()).Host + ":" + pPort + path;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Host " + HostNameAndPath + " was not found.\n\n" + ex.Message);
                return null;
            }

            // Check if credentials are good:
            if (pUserName.Length > 0)
            {
                List<String> folder_Contents = new List<string>();
                // The listing is read to the end; a rejected login surfaces as a WebException from
                // GetResponse, which this method does not catch.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(ftp_Path(returnAddress)));
                request.Credentials = new NetworkCredential(pUserName, pPassword);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string entry = reader.ReadLine();
                        while (entry != null)
                        {
                            folder_Contents.Add(entry);
                            entry = reader.ReadLine();
                        }

                        reader.Close();
                    }

                    response.Close();
                }
            }

            return returnAddress;
        }

        static String ftp_Path(String pAddress)
        {
            String returnString = pAddress;

            if (!returnString.ToLower().StartsWith("ftp:"))
                returnString = @"ftp://" + returnString;

            if (!returnString.EndsWith(@"/"))
                returnString = returnString + @"/";

            return returnString;
        }
    }
}
