using System.Net.Sockets;
using System.Net;
using System;

namespace ZenteDor.General.Core.Communication
{
    /// <summary>
    /// Sends and receives text messages over a TCP socket, each framed by a 10-digit decimal length
    /// prefix.
    /// </summary>
    public class Communicator
    {
        protected Socket socket;
        protected string IP;
        protected int port;
        protected System.IO.StreamWriter writer = null;
        protected System.IO.StreamReader reader = null;
        protected int timeOut;
        /// <summary>
        /// Records which direction was used first: 0 none, 1 read, 2 write. Disconnect uses it to
        /// choose the order in which the reader and writer are closed.
        /// </summary>
        protected int firstOperation = 0;

        /// <summary>
        /// Constructor of the Communicator
        /// </summary>
        /// <param name="socket">The provided socket</param>
        public Communicator(Socket socket)
        {
            this.socket = socket;
            this.writer = null;
            this.reader = null;
        }

        /// <summary>
        /// Sets a timeOut for reading and writting operations
        /// </summary>
        /// <param name="timeOut">The new time out in milliseconds</param>
        public void setTimeout(int timeOut)
        {
            // The same value applies to sends and receives; 0 or -1 means no timeout.
            this.socket.SendTimeout = timeOut;
            this.socket.ReceiveTimeout = timeOut;
            this.timeOut = timeOut;
        }

        /// <summary>
        /// Connect to a server with a specific endPOint and a specific timeout for this operation
        /// </summary>
        /// <param name="endPoint">The ip endpoint</param>
        /// <param name="timeoutMs"> The timeOut in milliseconds</param>
        /// <returns>The open socket</returns>
        /// <exception cref="System.Exception">When the operation fails.</exception>
        public static Socket ConnectToserver(IPEndPoint endPoint, int timeoutMs)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                socket.Blocking = false; // Enable non blocking mode to allow ourselves to handle connection timeout
                socket.Connect(endPoint);
                return socket;
            }
            catch (SocketException ex)
            {
                // A non-blocking connect that has started but not finished raises WSAEWOULDBLOCK
                // (10035). Any other error is fatal.
                if (ex.ErrorCode != (int) SocketError.WouldBlock) // WSAEWOULDBLOCK - This is OK as we are using non blocking IO
                {
                    // Fatal error
                    socket.Close ();
                    throw;
                }

                // Poll takes microseconds, so 5000 ms becomes 5,000,000. A timeoutMs above
                // 2,147,483 overflows int.
                int microSeconds = timeoutMs * 1000;
                // Writability signals that the connection attempt has finished; a refused attempt
                // also makes the socket writable and leaves its error set.
                if (!socket.Poll(microSeconds, SelectMode.SelectWrite)
                    || (int) socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error) != 0)
                {
                    // At this point socket has not been connected for the
                    // given timeout
                    socket.Close();
                    throw new System.Exception("The host failed to connect");
                }

                // Later reads and writes on this socket expect blocking calls.
                socket.Blocking = true; // Go back to blocking mode

                return socket;
            }
        }

        /// <summary>
        /// Constructor of the Communicator
        /// </summary>
        /// <param name="IP">The Ip of the server</param>
        /// <param name="port"> The port of the server</param>
        public Communicator(string IP, int port)
        {
            // The socket is created unconnected; Connect opens it with the stored address and
            // port.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.IP = IP;
            this.port = port;
            this.writer = null;
            this.reader = null;
        }

        /// <summary>
        /// Destructor of the Communicator
        /// </summary>
        ~Communicator()
        {
            try
            {
                if (this.reader != null)
                {
                    this.reader.Close();
                    this.reader = null;
                }
                if (this.writer != null)
                {
                    this.writer.Close();
                    this.writer = null;
                }
            }
            catch (SocketException)
            {
                if (this.socket != null)
                    this.socket.Close();
            }
        }

        /// <summary>
        /// Connects with the server with the given data on the constructor
        /// </summary>
        /// <returns>Was the operation a success, <c>true</c> otherwise <c>false</c>.</returns>
        public bool Connect()
        {
            try
            {
                // Any failure, including an unresolvable host, is reported as false instead of
                // thrown.
                this.socket.Connect(IP, port);
                return this.socket.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnects the connection with the server
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (this.firstOperation == 2)
                {
                    if (this.reader != null)
                    {
                        this.reader.Close();
                        this.reader = null;
                    }
                    if (this.writer != null)
                    {
                        this.writer.Close();
                        this.writer = null;
                    }
                }
                if (this.firstOperation == 1)
                {
                    if (this.writer != null)
                    {
                        this.writer.Close();
                        this.writer = null;
                    }
                    if (this.reader != null)
                    {
                        this.reader.Close();
                        this.reader = null;
                    }
                }
                // The streams do not own the socket, so closing them leaves the connection open.
                this.socket.Close();
            }
            catch (SocketException)
            {
                if (this.socket != null)
                    this.socket.Close();
            }
        }

        /// <summary>
        /// Check if the connection is established
        /// </summary>
        /// <returns>Is the connection estbalished, <c>true</c> otherwise <c>false</c>.</returns>
        public bool isConnected()
        {
            return this.socket.Connected;
        }

        /// <summary>
        /// Reads from the socket
        /// </summary>
        /// <returns>What was read</returns>
        public virtual string Read()
        {
            try
            {
                if (this.firstOperation == 0)
                    this.firstOperation = 1;
                // One reader per connection: it reads ahead, so a new one would drop what it buffered.
                if (this.reader == null)
                    this.reader = new System.IO.StreamReader(new NetworkStream(this.socket));
                var buffer = new char[10];
                // ReadBlock waits for all ten digits, which may arrive in several segments.
                if (this.reader.ReadBlock(buffer,0,10) < 10)
                    return null;
                int size = 0;
                try
                {

                    // A message is ten digits of length followed by that many characters, e.g.
                    // "0000000005hello". If the prefix is not a number, the count the socket
                    // currently has available is used instead.
                    size = int.Parse(new string(buffer));

                }
                catch (Exception)
                {
                    size = socket.Available;

                }
                // A negative length yields null; zero yields an empty string.
                if (size < 0)
                    return null;
                // Reads in chunks of at most 8192 characters until the announced count is reached.
                // A stream end before that gives null.
                var chunk = new char[Math.Min(size, 8192)];
                
                int totalRead = 0;
                var totalString = new System.Text.StringBuilder();
                while (totalRead < size)
                {
                    int charsRead =this.reader.Read(chunk, 0, Math.Min(chunk.Length, size - totalRead));
                    if (charsRead <= 0)
                        return null;
                    totalString.Append(chunk, 0, charsRead);
                    totalRead += charsRead;
                }
                
                return totalString.ToString();
            }
            catch (SocketException)
            {
                return null;
            }
            catch (Exception)
            {
                // Every failure is reported as null, so callers cannot tell a closed connection
                // from a bad prefix.
                return null;
            }
        }

        /// <summary>
        /// Writes to the socket
        /// </summary>
        /// <param name="message">The message to write</param>
        /// <returns>-1 if it wasn't able to write, the number of bytes written otherwise.</returns>
        public virtual int Write(byte[] message)
        {
            try
            {
                if (this.firstOperation == 0)
                    this.firstOperation = 2;
                var stream = new NetworkStream(this.socket);
                this.writer = new System.IO.StreamWriter(stream);
                // Framed as Write(string) frames text, one character per byte, so bytes 65 and 7
                // are sent as "0000000002A\u0007" and Read gives them back as "A\u0007".
                this.writer.Write(message.Length.ToString().PadLeft(10,'0'));
                foreach (var c in message)
                    this.writer.Write((char) c);

                this.writer.Flush();

                // Reports the number of input bytes, not the number of characters sent.
                return message.Length;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Writes to the socket
        /// </summary>
        /// <param name="message">The message to write</param>
        /// <returns>-1 if it wasn't able to write, the number of bytes written otherwise.</returns>
        public virtual int Write(string message)
        {
            try
            {
                if (this.firstOperation == 0)
                    this.firstOperation = 2;
                var stream = new NetworkStream(this.socket);
                this.writer = new System.IO.StreamWriter(stream);
                // The prefix counts UTF-16 characters, the same unit Read counts. "hello" goes out
                // as "0000000005hello" and 15 is returned.
                message = message.Length.ToString().PadLeft(10,'0')+message;
                this.writer.Write(message);
                this.writer.Flush();

                return message.Length;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
