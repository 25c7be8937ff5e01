namespace Barcodes
{
	internal class StringConverter
	{
		internal static void CopyStringToBytes(string text, int start, int length, byte[] target, int offset)
		{
			for (int i = 0; i < length; i++)
			{
				// Keeps only the low byte of each char, so characters above 255 lose their high
				// byte.
				target[i + offset] = (byte)(text[start + i] & '\u00ff');
			}
		}

		internal static void CopyStringToChars(string text, int start, int length, char[] target, int offset)
		{
			for (int i = 0; i < length; i++)
			{
				target[i + offset] = text[start + i];
			}
		}

		internal static byte[] StringToBytes(string text)
		{
			byte[] array = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				array[i] = (byte)(text[i] & '\u00ff');
			}
			return array;
		}

		internal static string BytesToString(byte[] data, int start, int length)
		{
			char[] array = new char[length];
			for (int i = 0; i < length; i++)
			{
				// Each byte becomes the char with the same code, the inverse of StringToBytes for
				// text limited to 0 to 255.
				array[i] = (char)data[start + i];
			}
			return new string(array, 0, length);
		}
	}
}
