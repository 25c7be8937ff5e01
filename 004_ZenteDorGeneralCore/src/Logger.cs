using System;
using System.IO;
using System.Diagnostics;
namespace ZenteDor.General.Core
{
    public class Logger
    {
        private string appName;
        public Logger(string appName)
        {
            this.appName = appName;
            // The Logs folder is made once here so Write only has to open the file.
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Logs"))
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Logs");
        }
        public void Write(string message)
        {
            string path;
            StreamWriter swr;
            try
            {
                // Date separators are swapped for '-' so the date cannot split the path into
                // folders; this gives one file per app name per day.
                if (DEBUG.isLogging())
                {
                    //creamos la ruta
                    path = AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + appName + "_Log_" + DateTime.Now.ToShortDateString().Replace("/", "-").Replace(@"\", "-") + ".log";
                    //creamos el StreamWriter
                    swr = new StreamWriter(path, true);
                    //escribimos en el stream el texto
                    swr.WriteLine(DateTime.Now + "[" + message + "]\n");
                    // Close flushes the text and releases the file so the next Write can append to
                    // it.
                    swr.Close();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    string sSource = "BoticaSell"; // nombre del origen del evento
                    // The event source is created only when missing because creating an existing one
                    // fails.
                    if (!EventLog.SourceExists(sSource))
                        EventLog.CreateEventSource(sSource, "Application");
                    //escribimos el Evento
                    EventLog.WriteEntry(sSource, ex.ToString());
                }
                catch (Exception)
                {
                    // Without rights on the event log (no administrator) the error is dropped, as
                    // the other overload does, so logging never fails the caller.
                }
            }
        }
        /// <summary>
        /// Same file and format as the other overload, plus the position in a second bracket; any
        /// failure here is swallowed with no event log entry.
        /// </summary>
        public void Write(string message, string position)
        {
            try
            {
                if (DEBUG.isLogging())
                {
                    //creamos la ruta
                    string path = AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + appName + "_Log_" + DateTime.Now.ToShortDateString().Replace("/", "-").Replace(@"\", "-") + ".log";
                    //creamos el StreamWriter
                    StreamWriter sw = new StreamWriter(path, true);
                    //escribimos en el stream el texto
                    sw.WriteLine(DateTime.Now + "[" + message + "][" + position + "]\n");
                    sw.Close();
                }
            }
            catch (Exception)
            {
                //silence!
            }
        }
    }
}
