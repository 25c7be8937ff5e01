/*
 * Controller thread that starts the barcode processors. run builds a Config from the settings file
 * in the application's base directory, checks the license, loads the settings, and then starts
 * each configured processor in list order. A failed license or load ends run without starting any
 * processor. Stop asks each processor to stop.
 */
using ZenteDor.General.Core;
using ZenteDor.General.Core.Threading;
using ZenteDor.LicenseManager;
using System;
using System.IO;

namespace ZenteDor.Barcode.DetectBatch.Core
{
    public class Processors : Thread
    {
        private Logger logger;
        private Config config;
        private bool __isLicensed;
        #region Constructors
        public Processors()
        {
            logger = new Logger("Zentedor.Barcoder_");
            DEBUG.setLoggin(true);
            logger.Write("Init Barcoder Controller Thread");
        }
        #endregion
        public bool isLicensed()
        {                        
            LicenseManager.LicenseManager lm = new LicenseManager.LicenseManager();
            // The key file must be in the base directory; its absence is reported before the
            // license manager is asked to validate it.
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "License.key"))
            {
                logger.Write("No se encuentra archivo de licencia, contacte con el administrador!");
                return false;
            }
            if(!lm.ValidateLicence("GO010", "BARCODER DETECTOR", AppDomain.CurrentDomain.BaseDirectory + "License.key", DateTime.Now, true))
            {
                logger.Write("Error en licencia:" + lm.getDescription());
                return false;
            }
            logger.Write("Licensed to:" + lm.getCompany() + "[" + lm.getLicenseQuantity() + "]");
            return true;
        }
        public void Stop()
        {
            // Returns quietly before run has set config or while the list is not yet built.
            if (this.config == null || this.config.Processors == null) return;
            foreach(Barcoder barcoder in this.config.Processors)
            {
                try
                {
                    // Each stop has its own try, so one failing processor does not leave the rest
                    // running; the errors are discarded without logging.
                    barcoder.Stop();
                }
                catch(Exception)
                {

                }
            }
        }
        public override void run()
        {            
            // config is assigned before the license check. A Stop after a refused license
            // therefore finds config set but Processors still null, and returns through the guard.
            config = new Config(AppDomain.CurrentDomain.BaseDirectory + "ZenteDor.Barcode.DetectBatch.Config.xml");
            this.__isLicensed = isLicensed();            
            if (!this.__isLicensed) return;
            else  if(!config.Load())
            {
                logger.Write("Error reading config file. Process is stopping. Ask your administrator");
                return;
            }
            foreach(Barcoder b in this.config.Processors)
            {
                b.start();
            }            
        }
    }
}
