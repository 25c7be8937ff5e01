namespace ZenteDor.Barcode.DetectBatch.Core
{
    /// <summary>
    /// File manager worker: processes batches as BarcoderNG into the final folder (the file
    /// manager's share).
    /// </summary>
    public class BarcoderBI : BarcoderNG
    {
        public BarcoderBI(string name, ProcessorData data, Config config) : base(name, data, config)
        {
        }
    }
}
