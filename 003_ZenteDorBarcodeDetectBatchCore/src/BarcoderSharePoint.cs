namespace ZenteDor.Barcode.DetectBatch.Core
{
    /// <summary>
    /// Worker of processor type "sharepoint": processes batches exactly as BarcoderNG.
    /// </summary>
    public class BarcoderSharePoint : BarcoderNG
    {
        public BarcoderSharePoint(string name, ProcessorData data, Config config) : base(name, data, config)
        {
        }
    }
}
