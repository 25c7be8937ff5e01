using ZenteDor.General.Core;
using ZenteDor.General.Core.Threading;

namespace ZenteDor.Barcode.DetectBatch.Core
{
    /// <summary>
    /// Base of the workers: one thread per configured processor, polling its folders while
    /// ___continue holds.
    /// </summary>
    public abstract class Barcoder : Thread
    {
        protected Logger logger;
        protected ProcessorData data;
        protected Config config;
        protected bool ___continue;

        public Barcoder(string name, ProcessorData data, Config config) : base(name)
        {
            this.data = data;
            this.config = config;
            logger = new Logger("ZenteDor.Barcoder_" + name);
        }
        /// <summary>
        /// Ends the polling loop after its current pass; run then stops its garbage collector.
        /// </summary>
        public void Stop()
        {
            this.___continue = false;
        }
    }
}
