using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZenteDor.General.Core.Communication
{
    /// <summary>
    /// Minimal FTP client over one control connection. Every public command holds the instance
    /// lock, which is re-entrant, so the connect overloads can call each other.
    /// </summary>
    public class SimpleFTP
    {

        /// <summary>
        /// Constructor of the simple FTP
        /// </summary>
        public SimpleFTP()
        {

        }

        /// <summary>
        /// Connect to the host
        /// </summary>
        /// <param name="host">Identifies the server</param>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual void connect(string host)
        {
            lock (this)
            {
                    // Port 21 is the standard FTP control port.
                    connect(host, 21);
            }

        }

        /// <summary>
        /// Connect to the host
        /// </summary>
        /// <param name="host">Identifies the server</param>
        /// <param name="port"> The port of the server</param>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual void connect(string host, int port)
        {
            lock (this)
            {
                // Logs in as anonymous with password anonymous.
                connect(host, port, "anonymous", "anonymous");
            }

        }

        /// <summary>
        /// Connect to the host
        /// </summary>
        /// <param name="host">Identifies the server</param>
        /// <param name="port"> The port of the server</param>
        /// <param name="user">The username to connect</param>
        /// <param name="pass">The password to use in connection</param>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual void connect(string host, int port, string user, string pass)
        {
            lock (this)
            {
                // socket stays set after a failed login, so a new connect needs disconnect first.
                if (socket != null)
                {
                    throw new System.IO.IOException("SimpleFTP is already connected. Disconnect first.");
                }

                socket = new TcpClient(host, port);

                

                // Both directions use the system's default code page; the writer sends no byte-order mark
                // (Mono's default is UTF-8 with one, which the server would read as part of USER).
                reader =
                    new StreamReader(
                        new StreamReader(socket.GetStream(), System.Text.Encoding.Default).BaseStream,
                        new StreamReader(socket.GetStream(), System.Text.Encoding.Default).CurrentEncoding);

                writer =
                new StreamWriter(
                    new StreamWriter(socket.GetStream(), System.Text.Encoding.Default).BaseStream,
                    System.Text.Encoding.Default.GetPreamble().Length == 0 ? System.Text.Encoding.Default : new System.Text.UTF8Encoding(false));

                string resp = readAll();
                // 220 is the server greeting.
                if (!resp.StartsWith("220"))
                {
                    throw new System.IO.IOException("SimpleFTP received an unknown response when connecting to the FTP server: " + resp);
                }

                sendLine("USER " + user);

                resp = readAll();
                // 230 means logged in without a password; 331 means a password is required.
                if (!resp.StartsWith("230"))
                {
                    // Trying to sign-in as an authorized user
                    if (resp.StartsWith("331"))
                    {
                        // Send and check password

                        sendLine("PASS " + pass);

                        resp = readAll();
                        if (!resp.StartsWith("230"))
                        {
                            throw new System.IO.IOException("SimpleFTP was unable to log in with the supplied password: " + resp);
                        }
                    }
                    else
                    {
                        throw new System.IO.IOException("SimpleFTP received an unknown response after sending the user: " + resp);
                    }
                }

            }

        }

        /// <summary>
        /// Disconnect from the ftp
        /// </summary>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual void disconnect()
        {
            lock (this)
            {
                try
                {
                    sendLine("QUIT");
                }
                finally
                {
                    // Closed and cleared even if QUIT cannot be sent, so connect can be called again.
                    // The QUIT reply is not read.
                    if (socket != null)
                        socket.Close();
                    socket = null;
                }
            }
        }

        /// <summary>
        /// Retreive the directory name
        /// </summary>
        /// <returns>The directory</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual string pwd()
        {
            lock (this)
            {
                sendLine("PWD");
                string dir = null;
                string reply = readAll();
                if (reply.StartsWith("257"))
                {

                    // A 257 reply names the directory in quotes, e.g. 257 "/pub" gives /pub.
                    // Without two quotes the result is null.
                    int firstQuote = reply.IndexOf('\"');
                    int secondQuote = reply.IndexOf('\"', firstQuote + 1);
                    if (secondQuote > 0)
                    {
                        dir = reply.Substring(firstQuote + 1, secondQuote - (firstQuote + 1));
                    }
                }

                return dir;
            }
        }

        /// <summary>
        /// Change working directory
        /// </summary>
        /// <param name="dir">the new directory name</param>
        /// <returns>Was the operation sucessful. true if sucessful,  false otherwise.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual bool cwd(System.String dir)
        {
            lock (this)
            {
                sendLine("CWD " + dir);
                string reply = readAll();
                // True only on a 250 reply.
                return (reply.StartsWith("250"));
            }
        }

        /// <summary>
        /// Upload a file to the FTP server. 
        /// </summary>
        /// <param name="file">The physical file to be read from and sent to the server.</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual bool stor(System.IO.FileInfo file)
        {
            lock (this)
            {
                if (System.IO.Directory.Exists(file.FullName))
                {
                    throw new System.IO.IOException("SimpleFTP cannot upload a directory.");
                }

                // Only the file name is sent, so the upload lands in the server's current
                // directory.
                System.String filename = file.Name;

                // The overload below closes the stream after a completed transfer; using closes it
                // when the transfer fails.
                using (FileStream input = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                    return stor(input, filename);
            }
        }

        /// <summary>
        /// Same as stor(File)
        /// </summary>
        /// <param name="inputStream">The source to read from</param>
        /// <param name="filename">The filename on the server</param>
        /// <returns>Was the operation sucessful, false otherwise.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        /// <see cref="stor(System.IO.FileInfo)">For more info.</see>
        public virtual bool stor(System.IO.Stream inputStream, System.String filename)
        {
            lock (this)
            {
                BufferedStream inStream = new BufferedStream(inputStream);

                // Request passive mode then parse the response
                sendLine("PASV");
                string response = readAll();
                if (!response.StartsWith("227"))
                {
                    throw new System.IO.IOException("SimpleFTP could not request passive mode: " + response);
                }

                System.String ip = null;
                int port = - 1;
                int opening = response.IndexOf('(');
                int closing = response.IndexOf(')', opening + 1);
                if (closing > 0)
                {
                    System.String dataLink = response.Substring(opening + 1, closing - (opening + 1));
                    global::SupportClass.Tokenizer tokenizer = new global::SupportClass.Tokenizer(dataLink, ",");
                    try
                    {
                        ip = tokenizer.NextToken() + "." + tokenizer.NextToken() + "." + tokenizer.NextToken() + "." + tokenizer.NextToken();
                        port = Int32.Parse(tokenizer.NextToken()) * 256 + Int32.Parse(tokenizer.NextToken());
                    }
                    catch (System.Exception e)
                    {
                        throw new System.IO.IOException("SimpleFTP received bad data link information: " + response + " With error:" + e);
                    }
                }

                // Get data Socket ready
                sendLine("STOR " + filename);
                // The data connection is opened before reading the reply, since the server may
                // hold back 150 until the client connects.
                TcpClient dataSocket = new TcpClient(ip, port);

                response = readAll();
                // 150 opens the data connection; 125 says it is already open.
                if (!response.StartsWith("150") && !response.StartsWith("125"))
                {
                    dataSocket.Close();
                    throw new System.IO.IOException("SimpleFTP was not allowed to send the file: " + response);
                }

                // Actually send everything
                BufferedStream dataOut = new BufferedStream(dataSocket.GetStream());
                sbyte[] buffer = new sbyte[4096];
                int read = 0;
                // Runs until ReadInput reports end of stream with -1. Only the first read bytes of
                // each converted buffer are written.
                while ((read = SupportClass.ReadInput(inStream, buffer, 0, buffer.Length)) != - 1)
                {

                    dataOut.Write(SupportClass.ToByteArray(buffer), 0, read);
                }
                dataOut.Flush();
                // Closing the data connection marks the end of the file; the server sends 226 only
                // after that.
                dataOut.Close();
                inStream.Close();

                response = readAll();
                return response.StartsWith("226");

            }
        }

        /// <summary>
        /// Change to binary for transfers.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual bool bin()
        {
            lock (this)
            {
                sendLine("TYPE I");
                System.String line = readAll();
                return line.StartsWith("200");
            }
        }

        /// <summary>
        /// Change to ascii for transfers.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        public virtual bool ascii()
        {
            lock (this)
            {
                sendLine("TYPE A");
                // Reads one line and expects "200 " with a space, i.e. a single-line reply.
                string line = readLine();
                return line.StartsWith("200 ");
            }
        }

        /// <summary>
        /// Actually send the command over the control connection.
        /// </summary>
        /// <param name="line">The Raw FTP command to send</param>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        private void sendLine(System.String line)
        {
            if (socket == null)
            {
                throw new System.IO.IOException("SimpleFTP is not connected.");
            }
            try
            {
                // FTP commands end with CRLF.
                writer.Write(line + "\r\n");
                writer.Flush();
                if (DEBUG)
                {
                    System.Console.Out.WriteLine("> " + line);
                }
            }
            catch (System.IO.IOException e)
            {
                // Clearing socket marks the instance disconnected so connect may be called again.
                socket = null;
                throw e;
            }
        }

        /// <summary>
        /// Read a line from the control connection.
        /// </summary>
        /// <returns>the line read.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        private System.String readLine()
        {
            // Null once the server closes the connection.
            string line = reader.ReadLine();
            if (DEBUG)
            {
                System.Console.Out.WriteLine("< " + line);
            }
            return line;
        }

        /// <summary>
        /// Read all the available data from the control connection.
        /// </summary>
        /// <returns>the data read.</returns>
        /// <exception cref="System.IO.IOException">If something went wrong.</exception>
        private System.String readAll()
        {
            try
            {
                // 5,000,000 ticks of 100 ns is half a second, giving the reply time to arrive
                // before reading.
                Thread.Sleep(new TimeSpan(5000000));
            }
            catch (Exception)
            {
            }
            System.String line = "";
            bool ready = true;
            // Collects characters until Peek finds nothing more. Callers check only the leading
            // reply code via StartsWith.
            do
            {
                char c = (char)reader.Read();
                line += c.ToString();
                ready = (reader.Peek() != -1);
                if (DEBUG) System.Console.Out.WriteLine("< " + c.ToString());

            } while (ready);

            return line;
        }

        // The active socket being used for communication over the control link.
        TcpClient socket = null;

        // A readable view of our socket.
        StreamReader reader = null;

        // A writable view of our socket.
        StreamWriter writer = null;

        /// <summary>
        /// When true, commands and reply characters are echoed to the console.
        /// </summary>
        static System.Boolean DEBUG = false;
    }
}
