/*
 * Creates a Processors instance and calls its start; the arguments go unused.
 */
namespace ZenteDor.Barcode.DetectBatch.Core
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Processors().start();
        }
    }
}
