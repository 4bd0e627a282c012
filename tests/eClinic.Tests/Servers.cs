using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace eClinic.Tests
{
    /// <summary>
    /// The outside servers on this machine, started once for the tests that need them and stopped when the tests end:
    /// Debian's pyftpdlib with the app's own FTP user and password, and aiosmtpd offering STARTTLS with the
    /// certificate .ci/run makes, keeping each message in a Maildir.
    /// </summary>
    static class Servers
    {
        public const string FtpAddress = "ftp://127.0.0.1:2121/ftp/eClinic/";
        public static readonly string FtpRoot = Directory.CreateTempSubdirectory("eclinic-ftp").FullName;
        public static readonly string MailDir = Path.Combine(Directory.CreateTempSubdirectory("eclinic-mail").FullName, "Maildir");
        static readonly Lazy<Process> ftp = new Lazy<Process>(() =>
        {
            foreach (var folder in new[] { "HinhSanPham", "HinhNhanVien", "HinhKhachHang", "HinhBan", "HinhDonVi" })
                Directory.CreateDirectory(Path.Combine(FtpRoot, "ftp", "eClinic", folder));
            return Run(2121, "-m pyftpdlib -i 127.0.0.1 -p 2121 -w -d " + FtpRoot + " -u <FTP_USER> -P <FTP_PASSWORD>");
        });
        static readonly Lazy<Process> smtp = new Lazy<Process>(() => Run(587, "-m aiosmtpd -n -l 127.0.0.1:587 "
            + "--tlscert /usr/local/share/ca-certificates/eclinic-smtp.crt --tlskey /etc/ssl/private/eclinic-smtp.key -c aiosmtpd.handlers.Mailbox " + MailDir));

        public static void StartFtp() => _ = ftp.Value;
        public static void StartSmtp() => _ = smtp.Value;

        static Process Run(int port, string arguments)
        {
            var info = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var part in arguments.Split(' ')) info.ArgumentList.Add(part);
            var process = Process.Start(info);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (!process.HasExited) process.Kill(); };
            for (int i = 0; i < 100 && !process.HasExited; i++, Thread.Sleep(100))
            {
                try { using var client = new TcpClient("127.0.0.1", port); return process; }
                catch (SocketException) { }
            }
            throw new TimeoutException("No server on port " + port + ": /usr/bin/python3 " + arguments);
        }
    }
}
