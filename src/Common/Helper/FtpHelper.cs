/*
 * Mirrors a remote FTP folder tree into a local folder. DownloadFtpDirectory fetches a detailed
 * listing of url and buffers every line. For each entry it either recurses with the entry's URL
 * and local path or streams the file to disk. Folders are told apart from files by the listing
 * text alone, for Unix-style and Windows-style servers, and every request at every depth reuses
 * the same credential.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

#pragma warning disable SYSLIB0014 // FtpWebRequest is obsolete, yet it is .NET's FTP client.
namespace Common.Helper
{
    public static class FtpHelper
    {
        /// <summary>
        /// Downloads the remote folder at url, with its subfolders, into localDir.
        /// </summary>
        public static void DownloadFtpDirectory(string url, NetworkCredential credential, string localDir)
        {
            // Made first so an empty remote folder still yields a local one and File.Create below
            // always has its parent folder.
            Directory.CreateDirectory(localDir);

            var lines = new List<string>();
            var listRequest = (FtpWebRequest)WebRequest.Create(url);
            listRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            listRequest.Credentials = credential;
            // The listing is read whole and its response disposed before any download or nested
            // listing starts a new request.
            using (var response = listRequest.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }

            foreach (var line in lines)
            {
                // Unix listing: "drwxr-xr-x 1 owner group 0 Jan 01 00:00 name"; Windows listing: "01-01-20 00:00AM <DIR> name".
                var unixStyle = line.StartsWith("d") || line.StartsWith("-");
                // The count caps the split so a name with spaces stays whole: a Unix line has
                // eight fields before the name, a Windows line three.
                var tokens = line.Split(new[] { ' ' }, unixStyle ? 9 : 4, StringSplitOptions.RemoveEmptyEntries);
                var name = tokens[tokens.Length - 1];
                // Skips self and parent entries, which would otherwise make the recursion revisit
                // the same folder forever.
                if (name == "." || name == "..")
                {
                    continue;
                }

                var remotePath = $"{url}/{name}";
                var localPath = Path.Combine(localDir, name);
                if (line.StartsWith("d") || line.Contains("<DIR>"))
                {
                    DownloadFtpDirectory(remotePath, credential, localPath);
                }
                else
                {
                    var downloadRequest = (FtpWebRequest)WebRequest.Create(remotePath);
                    downloadRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                    downloadRequest.Credentials = credential;
                    using (var response = downloadRequest.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var file = File.Create(localPath))
                    {
                        stream.CopyTo(file);
                    }
                }
            }
        }
    }
}
