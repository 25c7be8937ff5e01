/*
 * Tests Base64 padding and round trips, AsciiUtils padding and HTML entity coding, and Logger,
 * whose writes depend on the global switch DEBUG.setLoggin. The logger test restores that switch
 * and the environment variable in finally because both are process-wide.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using ZenteDor.General.Core;

namespace Tests.General
{
    public class CoreTests
    {
        /// <summary>
        /// Inputs of 3, 2 and 1 bytes give zero, one and two '=' pads; a null expected value
        /// compares against Convert.ToBase64String instead, here for UTF-8 text with multi-byte
        /// characters.
        /// </summary>
        [Theory]
        [InlineData("Man", "TWFu")]
        [InlineData("Ma", "TWE=")]
        [InlineData("M", "TQ==")]
        [InlineData("<estructura nombre=\"año\"/>", null)]
        public void Base64RoundTripsWithPadding(string text, string expected)
        {
            var base64 = new Base64();
            byte[] raw = Encoding.UTF8.GetBytes(text);
            string encoded = base64.encode(raw);
            Assert.Equal(expected ?? Convert.ToBase64String(raw), encoded);
            Assert.Equal(raw, base64.decode(encoded));
        }

        [Fact]
        public void AsciiFormatPadsAndHtmlCodingRoundTrips()
        {
            // The last argument picks the side: 0 pads on the left, 1 on the right, and text
            // longer than the width comes back unchanged.
            Assert.Equal("007", AsciiUtils.format("7", "0", 3, 0));
            Assert.Equal("7  ", AsciiUtils.format("7", " ", 3, 1));
            Assert.Equal("12345", AsciiUtils.format("12345", "0", 3, 0));

            string text = "<Año> ¿Qué tal? ¡Ñandú!";
            string encoded = AsciiUtils.htmlEncode(text);
            // Spaces become &nbsp;, and accented letters and inverted marks become named entities.
            Assert.Equal("&lt;A&ntilde;o&gt;&nbsp;&iquest;Qu&eacute;&nbsp;tal?&nbsp;&iexcl;&Ntilde;and&uacute;!", encoded);
            Assert.Equal(text, AsciiUtils.htmlDecode(encoded));
        }

        [Fact]
        public void LoggerWritesOnlyWhileLoggingIsOn()
        {
            string app = "CoreTests" + Guid.NewGuid().ToString("N");
            // Rebuilds the log file name as Logs/<app>_Log_<short date with / and \ replaced by
            // ->.log; the unique app name keeps runs apart.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs",
                app + "_Log_" + DateTime.Now.ToShortDateString().Replace("/", "-").Replace(@"\", "-") + ".log");
            var logger = new Logger(app);
            try
            {
                DEBUG.setLoggin(false);
                logger.Write("callado");
                Assert.False(File.Exists(path));

                DEBUG.setLoggin(true);
                logger.Write("primero");
                logger.Write("segundo", "Main");
                // Each Write appends one line ending in the message in brackets; a second argument
                // adds another bracketed part.
                string[] lines = File.ReadAllText(path).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("[primero]", lines[0].TrimEnd('\r'));
                Assert.EndsWith("[segundo][Main]", lines[1].TrimEnd('\r'));

                // The log file cannot be opened and the event log cannot be written either.
                File.Delete(path);
                // A directory with the log file's name makes opening the file fail, and the
                // variable points Mono's event log at an unusable path; Write must not throw.
                Directory.CreateDirectory(path);
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:/dev/null/log");
                logger.Write("sin permisos");
            }
            finally
            {
                DEBUG.setLoggin(false);
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                // The path is a directory if the last step ran, otherwise a file.
                if (Directory.Exists(path)) Directory.Delete(path); else File.Delete(path);
            }
        }
    }
}
