namespace ZenteDor.Barcode.DetectBatch.Core
{
    /// <summary>
    /// Worker of processor type "filemanager": processes batches exactly as BarcoderNG.
    /// </summary>
    public class BarcoderBI : BarcoderNG
    {
        public BarcoderBI(string name, ProcessorData data, Config config) : base(name, data, config)
        {
        }
    }
}
