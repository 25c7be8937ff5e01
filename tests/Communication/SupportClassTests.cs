/*
 * Checks two SupportClass helpers: a Tokenizer that splits on whitespace by default or on given
 * delimiter characters, and conversions between sbyte and byte data.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Tests.Communication
{
    public class SupportClassTests
    {
        [Fact]
        public void TokenizerSplitsOnDefaultAndGivenDelimiters()
        {
            // Runs of spaces, tabs and newlines, including leading and trailing ones, yield no
            // empty tokens, so Count is 3.
            var tokens = new SupportClass.Tokenizer("  uno dos\ttres\n");
            Assert.Equal(3, tokens.Count);
            Assert.Equal("uno", tokens.NextToken());
            Assert.True(tokens.HasMoreTokens());
            Assert.Equal("dos", tokens.NextToken());
            Assert.Equal("tres", tokens.NextToken());
            Assert.False(tokens.HasMoreTokens());

            // Either ',' or ';' splits, and the adjacent pair ",," still produces no empty token.
            var fields = new SupportClass.Tokenizer("a,,b;c", ",;");
            Assert.Equal(3, fields.Count);
            Assert.Equal(new[] { "a", "b", "c" }, new[] { fields.NextToken(), fields.NextToken(), fields.NextToken() });

            // With true as third argument, each delimiter is returned as a token of its own.
            var withDelims = new SupportClass.Tokenizer("a,b", ",", true);
            Assert.Equal(new[] { "a", ",", "b" }, new[] { withDelims.NextToken(), withDelims.NextToken(), withDelims.NextToken() });
        }

        [Fact]
        public void ReadInputAndToByteArrayConvertSignedBytes()
        {
            var target = new sbyte[4];
            var stream = new MemoryStream(new byte[] { 0x41, 0xFF, 0x80 });
            // Returns 3 of the 4 requested; 0xFF becomes -1 and 0x80 becomes -128 as
            // two's-complement sbytes, and the unread slot stays 0.
            Assert.Equal(3, SupportClass.ReadInput(stream, target, 0, 4));
            Assert.Equal(new sbyte[] { 0x41, -1, -128, 0 }, target);
            // At end of stream the result is -1, not 0.
            Assert.Equal(-1, SupportClass.ReadInput(stream, target, 0, 4));
            Assert.Equal(new byte[] { 0x41, 0xFF, 0x80, 0 }, SupportClass.ToByteArray(target));

            var chars = new sbyte[2];
            Assert.Equal(2, SupportClass.ReadInput(new StringReader("hi"), chars, 0, 2));
            Assert.Equal(new sbyte[] { (sbyte)'h', (sbyte)'i' }, chars);
            // The string overload encodes UTF-8, so "ñ" takes two bytes.
            Assert.Equal(Encoding.UTF8.GetBytes("año"), SupportClass.ToByteArray("año"));
            Assert.Null(SupportClass.ToByteArray((sbyte[])null));
        }
    }
}
