/*
 * Tests Communicator framing over loopback TCP. Each message is sent as a ten-digit, zero-padded
 * decimal length followed by its payload. The two connecting facts build a connected Communicator
 * in different ways: from host and port, or around the socket returned by ConnectToserver. Each
 * then hands the Communicator and the accepted server-side socket to Exchange. Exchange checks
 * writes, reads, a length prefix split across two sends, and disconnect. The last fact covers a
 * refused port and a peer that closes at once.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZenteDor.General.Core.Communication;

namespace Tests.Communication
{
    public class CommunicatorTests
    {
        /// <summary>
        /// Loops because one Receive may deliver fewer bytes than asked for; it returns only once
        /// exactly n bytes have arrived, or throws when the socket's receive timeout expires.
        /// </summary>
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
            peer.ReceiveTimeout = 3000;
            // The string overload returns the bytes sent including the prefix: 10 digits + 5
            // letters = 15. The byte-array overload below returns only the payload length, 2.
            Assert.Equal(15, c.Write("hello"));
            Assert.Equal("0000000005hello", Receive(peer, 15));
            Assert.Equal(2, c.Write(new byte[] { 65, 7 }));
            Assert.Equal("0000000002A\u0007", Receive(peer, 12));
            // Two frames arrive in one send, so each Read must consume exactly its own prefix and
            // payload and leave the rest buffered for the next call.
            peer.Send(Encoding.ASCII.GetBytes("0000000003abc0000000006second"));
            Assert.Equal("abc", c.Read());
            Assert.Equal("second", c.Read());
            // The length prefix arrives in two segments.
            peer.Send(Encoding.ASCII.GetBytes("00000"));
            string read = null;
            // Read runs on another thread because it blocks after the first five prefix digits;
            // the sleep lets it consume that partial segment before the rest is sent.
            var reading = new System.Threading.Thread(() => read = c.Read());
            reading.Start();
            System.Threading.Thread.Sleep(300);
            peer.Send(Encoding.ASCII.GetBytes("00002ok"));
            reading.Join();
            Assert.Equal("ok", read);
            c.Disconnect();
            Assert.False(c.isConnected());
            // A Receive returning 0 shows the peer saw an orderly close of the connection.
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
            // ConnectToserver reports a refused connection by throwing a plain Exception with this
            // message, while Connect above returns false instead.
            Assert.Equal("The host failed to connect", Assert.Throws<System.Exception>(() => Communicator.ConnectToserver(refused, 1000)).Message);

            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var c = new Communicator("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port);
            Assert.True(c.Connect());
            // The server side closes right after accepting, and Read then returns null rather than
            // throwing.
            l.AcceptSocket().Close();
            Assert.Null(c.Read());
            l.Stop();
        }
    }
}
