using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZenteDor.General.Core.Communication;

namespace Tests.Communication
{
    public class CommunicatorTests
    {
        static string Receive(Socket s, int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n) got += s.Receive(buf, got, n - got, SocketFlags.None);
            return Encoding.ASCII.GetString(buf);
        }

        static void Exchange(Communicator c, Socket peer)
        {
            c.setTimeout(3000);
            Assert.Equal(15, c.Write("hello"));
            Assert.Equal("0000000005hello", Receive(peer, 15));
            peer.Send(Encoding.ASCII.GetBytes("0000000003abc0000000006second"));
            Assert.Equal("abc", c.Read());
            Assert.Equal("second", c.Read());
            c.Disconnect();
            Assert.False(c.isConnected());
            peer.ReceiveTimeout = 3000;
            Assert.Equal(0, peer.Receive(new byte[1]));
        }

        [Fact]
        public void ConnectWriteReadDisconnect()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var c = new Communicator("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port);
            Assert.True(c.Connect());
            using (var peer = l.AcceptSocket()) Exchange(c, peer);
            l.Stop();
        }

        [Fact]
        public void ConnectToserverWrapsSocket()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var c = new Communicator(Communicator.ConnectToserver((IPEndPoint)l.LocalEndpoint, 5000));
            using (var peer = l.AcceptSocket()) Exchange(c, peer);
            l.Stop();
        }

        [Fact]
        public void ClosedPortAndClosedPeer()
        {
            Assert.False(new Communicator("127.0.0.1", LocalServer.FreePort()).Connect());
            var refused = new IPEndPoint(IPAddress.Loopback, LocalServer.FreePort());
            Assert.Equal("The host failed to connect", Assert.Throws<System.Exception>(() => Communicator.ConnectToserver(refused, 1000)).Message);

            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var c = new Communicator("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port);
            Assert.True(c.Connect());
            l.AcceptSocket().Close();
            Assert.Null(c.Read());
            l.Stop();
        }
    }
}
