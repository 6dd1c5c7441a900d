/*
 * Fetches the unit's logic.xml from its real-time controller: by SFTP from the first, then the
 * second path, then by FTP. An SFTP path the controller reports absent sets its ignore flag, so
 * later polls skip it. Returns the XML text, or null when every way fails; it never throws.
 */
using System;
using System.IO;
using System.Text;
using FluentFTP;
using Renci.SshNet;

namespace LogicProgram
{
    public static class FileDownloader
    {
        // Login on the controller: its factory account.
        private const string UserName = "admin";
        private const string Password = "";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        public static string DownloadLogicXml(string host, ref bool ignoreSftp1, string sftpPath1,
            ref bool ignoreSftp2, string sftpPath2, string ftpPath)
        {
            if (!ignoreSftp1 || !ignoreSftp2)
            {
                try
                {
                    using var sftp = new SftpClient(host, UserName, Password);
                    sftp.ConnectionInfo.Timeout = Timeout;
                    sftp.Connect();
                    string xml = ReadSftp(sftp, ref ignoreSftp1, sftpPath1) ?? ReadSftp(sftp, ref ignoreSftp2, sftpPath2);
                    if (xml != null) return xml;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"SFTP download from {host} failed: {ex.Message}");
                }
            }

            try
            {
                using var ftp = new FtpClient(host, UserName, Password);
                ftp.Config.ConnectTimeout = (int)Timeout.TotalMilliseconds;
                ftp.Connect();
                return ftp.DownloadBytes(out byte[] bytes, ftpPath) ? Encoding.UTF8.GetString(bytes) : null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"FTP download from {host} failed: {ex.Message}");
                return null;
            }
        }

        private static string ReadSftp(SftpClient sftp, ref bool ignore, string path)
        {
            if (ignore) return null;
            if (!sftp.Exists(path))
            {
                ignore = true;
                return null;
            }
            return sftp.ReadAllText(path);
        }
    }
}
