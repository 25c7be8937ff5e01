using System;
using System.Windows.Forms;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace SelmeTec
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SetFontResolver();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ConfigurationDocumentalStructure(args.Length > 0 ? args[0] : ""));
        }

        /// <summary>
        /// PDFsharp finds no fonts by itself on Linux; the resolver may be set only once.
        /// </summary>
        public static void SetFontResolver()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        }
    }
}
