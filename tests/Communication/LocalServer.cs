/*
 * Base fixture that creates a unique temp folder, starts a server process, and waits until that
 * process accepts TCP connections on its port. Dispose kills the process if it is still running
 * and deletes the folder. Vsftpd derives from it, and MailerTests uses it directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Communication
{
    // Runs a server process on loopback in a temp folder; Dispose stops it by its own process id.
    public class LocalServer : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "comm" + Guid.NewGuid().ToString("N"));
        public int Port;
        Process proc;

        public LocalServer() { Directory.CreateDirectory(Dir); }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port, which is then released; it is only
        /// likely to still be free when the caller binds it.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// Probes by opening and at once closing a TCP connection; a refusal surfaces as
        /// SocketException.
        /// </summary>
        public static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public static void Run(string file, string args) { Process.Start(file, args).WaitForExit(); }

        public void Start(string file, string args, int port)
        {
            Port = port;
            // Both loops wait up to 10 s (100 × 100 ms): first for the port to be released, then
            // for the new process to listen on it.
            for (int i = 0; i < 100 && Listening(port); i++) Thread.Sleep(100); // another run may still hold a fixed port
            proc = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);
            if (!Listening(port)) throw new Exception(file + " is not listening on " + port);
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes the process release the folder and port before the
            // folder is deleted.
            if (proc != null && !proc.HasExited) { proc.Kill(); proc.WaitForExit(); }
            Directory.Delete(Dir, true);
        }
    }
}
