using System;
using System.Net;

namespace ZenteDor.General.Core.Communication
{
    using System.IO;
    using System.Net;
    /// <summary>
    /// Uploads files through FtpWebRequest to a server given by host name or IP.
    /// </summary>
    public class FTP
    {

        string ipServer;

        public FTP(string ipServer)
        {
            this.ipServer = ipServer;
        }

        /// <summary>
        /// Puts the specified file in the specified location
        /// </summary>
        /// <param name="fileNameSource">The file name in the source.</param>
        /// <param name="fileNameTarget">The file name in the ftp server.</param>
        /// <param name="user">The ftp username</param>
        /// <param name="password">The ftp password</param>
        /// <returns>Was the file sent, <c>true</c> otherwise <c>false</c>.</returns>
        public bool Put(string fileNameSource, string fileNameTarget, string user, string password)
        {
            try
            {
                //Create our FTP request object
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create("ftp://" + this.ipServer + "/" + fileNameTarget);
                //Specify the type of FTP request we're going to make
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                //Provide the authentication credentials
                ftpRequest.Credentials = new NetworkCredential(user, password);

                //Read in the file to be uploaded 
                byte[] fileContents = File.ReadAllBytes(fileNameSource);
                //The size of the file is required so the content length in the FTPWebRequest is filled
                ftpRequest.ContentLength = fileContents.Length;

                //Grab the request stream and write the contents of the file to it.
                using (Stream requestStream = ftpRequest.GetRequestStream())
                {
                    // ContentLength was set to this exact byte count before the stream was requested.
                    requestStream.Write(fileContents, 0, fileContents.Length);
                    requestStream.Close();
                }

                // Grab the response so we get the status info in the 'response'
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();

                // Print out some basic info
                Console.WriteLine("Upload File Complete, status {0}", response.StatusDescription);

                //Cleanup
                response.Close();

                // True only once the server's response has been read without error.
                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing source file or a rejected login, is logged and
                // reported as false rather than thrown.
                new Logger(typeof(FTP).FullName).Write("Error sending FTP:" + e.ToString());
                return false;
            }
        }
    }
}
