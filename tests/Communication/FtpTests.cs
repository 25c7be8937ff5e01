/*
 * Tests FTP and SimpleFTP uploads, mostly against a real vsftpd started by the Vsftpd fixture,
 * which xUnit shares among all FtpTests facts through IClassFixture. Source files are written into
 * the fixture folder outside the FTP root, and each upload is compared byte for byte with the copy
 * that lands in root/up. The last fact replaces vsftpd with a scripted control server on a
 * background thread. It checks that stor accepts a 125 preliminary reply and that disconnect sends
 * QUIT.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZenteDor.General.Core.Communication;

namespace Tests.Communication
{
    // vsftpd on a free loopback port, anonymous uploads into ROOT/up.
    public sealed class Vsftpd : LocalServer
    {
        public string Up { get { return Path.Combine(Dir, "root", "up"); } }

        public Vsftpd()
        {
            // The root is made non-writable (555) and only up writable (777), so anonymous uploads
            // can land only in up.
            Directory.CreateDirectory(Up);
            Directory.CreateDirectory(Path.Combine(Dir, "empty"));
            Run("chmod", "555 " + Path.Combine(Dir, "root"));
            Run("chmod", "777 " + Up);
            int port = FreePort();
            string conf = Path.Combine(Dir, "vsftpd.conf");
            // Listens on loopback in the foreground so Start can track and kill the process,
            // allows anonymous login without a password plus anonymous uploads, answers passive
            // mode with the loopback address, and runs as the launching user.
            File.WriteAllText(conf, "listen=YES\nlisten_address=127.0.0.1\nlisten_port=" + port + "\nbackground=NO\n"
                + "anonymous_enable=YES\nanon_root=" + Path.Combine(Dir, "root") + "\nno_anon_password=YES\nwrite_enable=YES\n"
                + "anon_upload_enable=YES\nlocal_enable=NO\npasv_enable=YES\npasv_address=127.0.0.1\nsecure_chroot_dir="
                + Path.Combine(Dir, "empty") + "\nseccomp_sandbox=NO\nrun_as_launching_user=YES\n");
            Start("/usr/sbin/vsftpd", conf, port);
        }
    }

    public class FtpTests : IClassFixture<Vsftpd>
    {
        readonly Vsftpd ftp;
        public FtpTests(Vsftpd ftp) { this.ftp = ftp; }

        string Source(string name, byte[] data)
        {
            string path = Path.Combine(ftp.Dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void PutUploadsFile()
        {
            // CR, LF, zero and 255 are included so that any line-ending or text conversion during
            // the upload would show up in the comparison.
            var data = new byte[] { 0, 1, 2, 255, 13, 10, 65 };
            var f = new FTP("127.0.0.1:" + ftp.Port);
            Assert.True(f.Put(Source("put.bin", data), "up/put.bin", "anonymous", "x"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(ftp.Up, "put.bin")));
            // A local file that does not exist makes Put return false rather than throw.
            Assert.False(f.Put(Path.Combine(ftp.Dir, "missing.bin"), "up/missing.bin", "anonymous", "x"));
        }

        [Fact]
        public void SimpleFtpSession()
        {
            var s = new SimpleFTP();
            s.connect("127.0.0.1", ftp.Port, "anonymous", "x");
            // The server reports the absolute anon_root path as the working directory.
            Assert.Equal(Path.Combine(ftp.Dir, "root"), s.pwd());
            Assert.True(s.cwd("up"));
            Assert.True(s.bin());
            var data = new byte[5000];
            new Random(1).NextBytes(data);
            Assert.True(s.stor(new FileInfo(Source("file.bin", data))));
            Assert.True(s.ascii());
            // In ascii mode "hi" has no line ends, so the stored file must still equal the two
            // bytes sent.
            Assert.True(s.stor(new MemoryStream(new byte[] { 104, 105 }), "stream.txt"));
            // A directory with a non-ASCII name checks that cwd and pwd carry such names both
            // ways.
            Directory.CreateDirectory(Path.Combine(ftp.Up, "año"));
            Assert.True(s.cwd("año"));
            Assert.Equal(Path.Combine(ftp.Up, "año"), s.pwd());
            // A second connect on a session that is already connected throws IOException.
            Assert.Throws<IOException>(() => s.connect("127.0.0.1", ftp.Port, "anonymous", "x"));
            s.disconnect();
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(ftp.Up, "file.bin")));
            Assert.Equal("hi", File.ReadAllText(Path.Combine(ftp.Up, "stream.txt")));
        }

        /// <summary>
        /// Sends one reply line, then waits for the client's next command and discards it, so each
        /// scripted reply answers one command in order.
        /// </summary>
        static void Reply(Socket peer, string line)
        {
            peer.Send(Encoding.ASCII.GetBytes(line + "\r\n"));
            peer.Receive(new byte[100]);
        }

        [Fact]
        public void SimpleFtpStoresOnReply125AndDisconnectClosesTheConnection()
        {
            var control = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
            Socket peer = null;
            string stored = null;
            var server = new System.Threading.Thread(() =>
            {
                peer = control.AcceptSocket();
                Reply(peer, "220 hola");
                Reply(peer, "230 dentro");
                // The 227 reply encodes the data port as two numbers, port / 256 and port % 256;
                // port 40000 gives 156,64.
                Reply(peer, "227 Pasivo (127,0,0,1," + dataPort / 256 + "," + dataPort % 256 + ")");
                // The previous Reply already consumed the client's next command, so the server
                // opens the data side and answers it directly.
                using (var reader = new StreamReader(new NetworkStream(data.AcceptSocket(), true)))
                {
                    // The data connection is already open, so the server answers 125, not 150.
                    peer.Send(Encoding.ASCII.GetBytes("125 abierta\r\n"));
                    // ReadToEnd returns only when the client closes its side of the data
                    // connection after sending.
                    stored = reader.ReadToEnd();
                }
                peer.Send(Encoding.ASCII.GetBytes("226 hecho\r\n"));
            }) { IsBackground = true };
            server.Start();
            var s = new SimpleFTP();
            s.connect("127.0.0.1", ((IPEndPoint)control.LocalEndpoint).Port, "u", "p");
            Assert.True(s.stor(new MemoryStream(new byte[] { 104, 105 }), "hi.txt"));
            Assert.Equal("hi", stored);
            s.disconnect();
            // Reads until the client closes the control connection; the timeout turns a connection
            // that never closes into a failure instead of a hang.
            peer.ReceiveTimeout = 3000;
            byte[] got = new byte[100];
            int all = 0, n;
            while ((n = peer.Receive(got, all, got.Length - all, SocketFlags.None)) > 0) all += n;
            // QUIT must be the only command sent after the transfer.
            Assert.Equal("QUIT\r\n", Encoding.ASCII.GetString(got, 0, all));
            control.Stop();
            data.Stop();
        }
    }
}
