// Stand-in for GenCode128 (outside code no registry serves): only MakeBarcodeImage, which 007 calls.
// The Code 128 encoding is handed to ZXing.Net; this file only draws the modules as bars.
using System.Drawing;
using ZXing.OneD;

namespace GenCode128
{
    public static class Code128Rendering
    {
        public static Image MakeBarcodeImage(string InputData, int BarWeight, bool AddQuietZone)
        {
            bool[] modules = new Code128Writer().encode(InputData);
            int quiet = AddQuietZone ? 10 : 0;
            int height = 40 * BarWeight;
            Bitmap bmp = new Bitmap((modules.Length + 2 * quiet) * BarWeight, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int i = 0; i < modules.Length; i++)
                    if (modules[i])
                        g.FillRectangle(Brushes.Black, (quiet + i) * BarWeight, 0, BarWeight, height);
            }
            return bmp;
        }
    }
}
