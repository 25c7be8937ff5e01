/*
 * Background thread that repeatedly scans one directory and deletes each file whose creation time
 * is older than a set number of minutes, logging every attempt. The run loop keeps going while the
 * continue flag is true; Stop clears that flag so the loop exits at its next check, then calls the
 * base stop.
 */
using ZenteDor.General.Core;
using ZenteDor.General.Core.Threading;
using System;
using System.IO;

namespace ZenteDor.Barcode.DetectBatch.Core
{
    public class BargageCollectorFiles : Thread
    {
        private bool ____continue;
        private int minutsToDebug;
        private string path;
        private Logger logger;
        public BargageCollectorFiles(int minutsToDebug, string path)
        {
            this.____continue = true;
            this.minutsToDebug = minutsToDebug;
            this.path = path;
            logger = new Logger("GARBAGECOLLECTOR");
        }
        public void Stop()
        {
            this.____continue = false;
            stop();
        }
        public override void run()
        {
            while(____continue)
            {
                try
                {
                    String[] filesList = System.IO.Directory.GetFiles(path);
                    foreach (String filename in filesList)
                    {                        
                        // The result is negative once creation time plus the age limit is before
                        // now. With minutsToDebug 720, a file created at 08:00 is deleted on the
                        // first pass after 20:00. Only files directly in path are listed, not
                        // subfolders.
                        int x = System.IO.File.GetCreationTime(filename).AddMinutes(minutsToDebug).CompareTo(DateTime.Now);
                        if (x < 0)
                        {
                            // Each file has its own try, so a locked or vanished file is logged
                            // and the rest of the list is still processed.
                            try
                            {
                                logger.Write("Processing " + filename + ":" + System.IO.File.GetCreationTime(filename).ToString() + "- NOW:" + DateTime.Now.ToString());
                                System.IO.File.Delete(filename);
                                logger.Write("Garbage Collector File " + filename + " deleted");                                
                            }
                            catch (Exception e)
                            {
                                logger.Write("Garbage Collector File " + filename + " not deleted:" + e);
                            }
                        }
                    }                    
                    sleep(30*1000);
                }
                catch(Exception e)
                {
                    // A failure listing the directory is logged and the same sleep is applied, so
                    // the loop does not spin without pause.
                    logger.Write("Error Garbage Collector:" + e);
                    sleep(30 * 1000);
                }
            }
        }
    }
}
