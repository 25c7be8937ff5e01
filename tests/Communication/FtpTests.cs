using System;
using System.IO;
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
            Directory.CreateDirectory(Up);
            Directory.CreateDirectory(Path.Combine(Dir, "empty"));
            Run("chmod", "555 " + Path.Combine(Dir, "root"));
            Run("chmod", "777 " + Up);
            int port = FreePort();
            string conf = Path.Combine(Dir, "vsftpd.conf");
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
            var data = new byte[] { 0, 1, 2, 255, 13, 10, 65 };
            var f = new FTP("127.0.0.1:" + ftp.Port);
            Assert.True(f.Put(Source("put.bin", data), "up/put.bin", "anonymous", "x"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(ftp.Up, "put.bin")));
            Assert.False(f.Put(Path.Combine(ftp.Dir, "missing.bin"), "up/missing.bin", "anonymous", "x"));
        }

        [Fact]
        public void SimpleFtpSession()
        {
            var s = new SimpleFTP();
            s.connect("127.0.0.1", ftp.Port, "anonymous", "x");
            Assert.Equal(Path.Combine(ftp.Dir, "root"), s.pwd());
            Assert.True(s.cwd("up"));
            Assert.True(s.bin());
            var data = new byte[5000];
            new Random(1).NextBytes(data);
            Assert.True(s.stor(new FileInfo(Source("file.bin", data))));
            Assert.True(s.ascii());
            Assert.True(s.stor(new MemoryStream(new byte[] { 104, 105 }), "stream.txt"));
            Assert.Throws<IOException>(() => s.connect("127.0.0.1", ftp.Port, "anonymous", "x"));
            s.disconnect();
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(ftp.Up, "file.bin")));
            Assert.Equal("hi", File.ReadAllText(Path.Combine(ftp.Up, "stream.txt")));
        }
    }
}
