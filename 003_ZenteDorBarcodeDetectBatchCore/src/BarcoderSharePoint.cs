namespace ZenteDor.Barcode.DetectBatch.Core
{
    /// <summary>
    /// SharePoint worker: processes batches as BarcoderNG into the final folder (the library
    /// mapped as a folder).
    /// </summary>
    public class BarcoderSharePoint : BarcoderNG
    {
        public BarcoderSharePoint(string name, ProcessorData data, Config config) : base(name, data, config)
        {
        }
    }
}
