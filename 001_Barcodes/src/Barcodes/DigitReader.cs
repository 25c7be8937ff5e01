using System.Collections;

namespace Barcodes
{
	/// <summary>
	/// Base of the digit readers: matches a group of runs against the patterns table, whose keys are the
	/// module widths of each pattern written as decimal digits.
	/// </summary>
	internal abstract class DigitReader : BarcodeDecoder
	{
		internal Hashtable patterns;

		/// <summary>
		/// Scales count runs to modules, rounding with the error carried on; then retries with the
		/// worst-rounded run rounded the other way, then both from the right. Returns the code if it
		/// lies in [minCode, maxCode], else -1.
		/// </summary>
		internal int MatchPattern(int[] runs, int start, int count, int modules, int minCode, int maxCode, bool flag)
		{
			int total = 0;
			for (int i = 0; i < count; i++)
			{
				total += runs[start + i];
			}
			if (total == 0)
			{
				return -1;
			}
			int[] remainders = new int[count];
			for (int pass = 0; pass < 2; pass++)
			{
				bool backward = pass == 1;
				int code = this.Match(runs, start, count, modules, total, -1, backward, remainders, minCode, maxCode);
				if (code != -1)
				{
					return code;
				}
				int worst = 0;
				for (int j = 1; j < count; j++)
				{
					if (System.Math.Abs(remainders[j]) > System.Math.Abs(remainders[worst]))
					{
						worst = j;
					}
				}
				code = this.Match(runs, start, count, modules, total, worst, backward, remainders, minCode, maxCode);
				if (code != -1)
				{
					return code;
				}
			}
			return -1;
		}

		private int Match(int[] runs, int start, int count, int modules, int total, int flip, bool backward, int[] remainders, int minCode, int maxCode)
		{
			int[] widths = new int[count];
			int carry = 0;
			for (int n = 0; n < count; n++)
			{
				int j = backward ? count - 1 - n : n;
				int scaled = runs[start + j] * modules + carry;
				int width = scaled / total;
				int remainder = scaled % total;
				if (width == 0 || (remainder > total / 2) != (j == flip))
				{
					width++;
					remainder -= total;
				}
				widths[j] = width;
				carry = remainder;
				if (flip == -1)
				{
					remainders[j] = remainder;
				}
			}
			int key = 0;
			for (int k = 0; k < count; k++)
			{
				key = key * 10 + widths[k];
			}
			if (this.patterns.Contains(key))
			{
				int code = (int)this.patterns[key];
				if (code >= minCode && code <= maxCode)
				{
					return code;
				}
			}
			return -1;
		}
	}
}
