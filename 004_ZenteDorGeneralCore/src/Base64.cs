/*
 * Encodes bytes as Base64 text with the standard alphabet and '=' padding, and decodes such text
 * back to bytes. encode walks the input three bytes at a time through encodeBlock, which maps each
 * 6-bit group through getChar. decode reverses this four characters at a time using getValue.
 */
using System;
namespace ZenteDor.General.Core
{
    public class Base64
    {
        public string encode(byte[] raw)
        {
            string encoded = "";

            for (int i = 0; i < raw.Length; i += 3)
            {
                encoded += new string(encodeBlock(raw, i));
            }

            return encoded;
        }

        protected char[] encodeBlock(byte[] raw, int offset)
        {
            int block = 0;
            // slack counts the bytes after offset, so end caps the read at three bytes, and a
            // slack of 0 or 1 marks a short final block.
            int slack = raw.Length - offset - 1;
            int end = (slack >= 2) ? 2 : slack;

            for (int i = 0; i <= end; i++)
            {
                byte b = raw[offset + i];
                int neuter = (b < 0) ? b + 256 : b;
                block += neuter << (8 * (2 - i));
            }

            char[] base64 = new char[4];

            for (int i = 0; i < 4; i++)
            {
                int sixbit = (block >> (6 * (3 - i))) & 0x3f;
                base64[i] = getChar(sixbit);
            }

            // Unfilled output positions become '='. For example, the single byte 0x4D gives block
            // 0x4D0000, groups 19,16,0,0, and output "TQ==".
            if (slack < 1) base64[2] = '=';
            if (slack < 2) base64[3] = '=';

            return base64;
        }
        protected char getChar(int sixBit)
        {
            if (sixBit >= 0 && sixBit <= 25)
                return (char)('A' + sixBit);

            if (sixBit >= 26 && sixBit <= 51)
                return (char)('a' + (sixBit - 26));

            if (sixBit >= 52 && sixBit <= 61)
                return (char)('0' + (sixBit - 52));

            if (sixBit == 62)
                return '+';

            if (sixBit == 63)
                return '/';

            return '?';
        }
        public byte[] decode(string base64)
        {
            if (base64.Equals(""))
                return null;

            int pad = 0;
            for (int i = base64.Length - 1; base64.Substring(i, 1) == "="; i--)
                pad++;

            // Four characters give three bytes, minus the padding, so "TQ==" gives 4*6/8 - 2 = 1
            // byte. The input is expected to be a whole number of four-character groups.
            int length = base64.Length * 6 / 8 - pad;
            byte[] raw = new byte[length];
            int rawIndex = 0;

            for (int i = 0; i < base64.Length; i += 4)
            {
                int block = (getValue(base64.Substring(i, 1)) << 18) + (getValue(base64.Substring(i + 1, 1)) << 12) + (getValue(base64.Substring(i + 2, 1)) << 6) + getValue(base64.Substring(i + 3, 1));

                // The bound on raw.Length drops the zero bytes that the padding adds to the last
                // group.
                for (int j = 0; j < 3 && rawIndex + j < raw.Length; j++)
                    raw[rawIndex + j] = (byte)((block >> (8 * (2 - j))) & 0xff);

                rawIndex += 3;
            }

            return raw;
        }

        protected int getValue(string cc)
        {
            char c = cc.ToCharArray()[0];

            if (c >= 'A' && c <= 'Z')
                return c - 'A';

            if (c >= 'a' && c <= 'z')
                return c - 'a' + 26;

            if (c >= '0' && c <= '9')
                return c - '0' + 52;

            if (c == '+')
                return 62;

            if (c == '/')
                return 63;

            if (c == '=')
                return 0;

            return -1;
        }
    }
}
