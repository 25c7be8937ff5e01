/*
 * Decodes Interleaved 2 of 5 from rows of alternating bar and space widths. ScanRow slides a
 * 14-run window along a row to find start-guard and stop-guard blocks. DecodeRow splits a whole
 * row into a 14-run start block, 10-run digit pairs and a 13-run stop block. Both rely on
 * DecodePair, which classifies runs as narrow or wide and looks the patterns up in patternTable.
 * Hits go out through FindOrAddBlock and FindOrAddPath, and Transform turns the collected digit
 * values into text.
 */
namespace Barcodes
{
	using System;
	using Hashtable = System.Collections.Hashtable;
	using ArrayList = System.Collections.ArrayList;

	/// <summary>
	/// Reads the bar/space digit pairs of Interleaved 2 of 5 from run-length arrays. The buffers are
	/// fields reused by every call, so one instance must not decode on two threads at once.
	/// </summary>
	internal class Interleaved2of5Reader : BarcodeDecoder
	{
		/// <summary>
		/// The array index is the digit value; each pattern marks exactly two of its five elements
		/// as wide ('1').
		/// </summary>
		private string[] patterns = new string[]{"00110", "10001", "01001", "11000", "00101", "10100", "01100", "00011", "10010", "01010"};
		private Hashtable patternTable;
		private ArrayList digits;
		private bool useCheckSum;
		private char[] barPattern;
		private char[] barDigits;
		private char[] spaceDigits;
		private int[] widths;

		public Interleaved2of5Reader(bool checkSumFlag)
		{
			patternTable = new Hashtable();
			for (var i = 0; i < patterns.Length; i++)
			{
				// Reverse map from pattern string to digit, used by DecodePair.
				patternTable[patterns[i]] = i;
			}
			// Sized for the longest window of 14 runs; DecodePair uses only the first length
			// entries.
			barPattern = new char[14];
			barDigits = new char[5];
			spaceDigits = new char[5];
			widths = new int[14];
			digits = new ArrayList();
			useCheckSum = checkSumFlag;
			Symbology = 6;
		}

		/// <summary>
		/// Accepts only counts of at least 17 that end in 7. A 37-run row, which DecodeRow splits
		/// as 14 + 10 + 13, gives 2; 27 gives 0, 17 gives -2 and 30 gives -1.
		/// </summary>
		internal override int ComputeIndex(int runCount)
		{
			if (runCount >= 17 && runCount % 10 == 7)
			{
				return (runCount - 27) / 5;
			}
			return -1;
		}

		internal override bool UsesChecksum()
		{
			return useCheckSum;
		}

		internal override double GetPrimaryGapRatio()
		{
			return 0;
		}

		internal override double GetSecondaryGapRatio()
		{
			return 0;
		}

		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group)
		{
			// When the first run is zero, scanning starts at run 3 instead of run 1, so pos is odd
			// either way and keeps that parity as it steps by two.
			int pos = runs[0] == 0 ? 3 : 1;
			// windowSum is the total width of runs[pos..pos+13]: a start guard plus one digit
			// pair.
			int windowSum = runs[pos];
			int i;
			for (i = 1; i < 14; i++)
			{
				windowSum += runs[pos + i];
			}
			int best = 32767;
			int ratio = 2;
			// Each step tests the window as a start block and its first 13 runs as a stop block,
			// then slides on by one bar/space pair.
			while (pos + 13 < runCount)
			{
				int startDigit;
				if (pos < runCount - 14)
				{
					// A start needs a quiet zone. Either the window opens the row, or the run
					// before it is wider than half the window (ratio 2), and the run after must be
					// narrower than half. Example: a window of 180 needs a previous run over 90
					// and a next run under 90.
					if (pos == 1 || windowSum < runs[pos - 1] * ratio)
					{
						if (runs[pos + 14] < windowSum / 2)
						{
							startDigit = DecodePair(runs, pos, 14, 18, windowSum, 256, 511);
							if (startDigit != -1)
							{
								// The code is 256 + bar*16 + space, so dividing keeps the bar
								// digit; 10, DecodePair's tie marker, is rejected.
								startDigit = (startDigit - 256) / 16;
								if (startDigit < 10)
								{
									FindOrAddBlock(x, y, runs, pos, 14, angle, startDigit, true, group);
									if (windowSum < best)
									{
										// best keeps the narrowest window width that matched.
										best = windowSum;
									}
								}
							}
						}
					}
				}
				// endSum covers runs[pos..pos+12], the last digit pair plus the three stop-guard
				// runs.
				int endSum = windowSum - runs[pos + 13];
				// Mirrored quiet-zone test for a stop: the run before must be under half of
				// endSum, and runs[pos+13] must exceed half of it unless the window ends the row.
				if (runs[pos - 1] < endSum / 2)
				{
					if (pos == runCount - 14 || endSum < runs[pos + 13] * ratio)
					{
						int endDigit = DecodePair(runs, pos, 13, 18, endSum, 512, 767);
						if (endDigit != -1)
						{
							// The code is 512 + bar*16 + space, so the remainder keeps the space
							// digit.
							endDigit = (endDigit - 512) % 16;
							if (endDigit < 10)
							{
								FindOrAddBlock(x, y, runs, pos, 13, angle, endDigit, false, group);
								if (windowSum < best)
								{
									best = windowSum;
								}
							}
						}
					}
				}
				// Dropping two runs at the front and adding two at the end keeps the window
				// starting on the same parity.
				windowSum -= runs[pos] + runs[pos + 1];
				pos += 2;
				windowSum += runs[pos + 12] + runs[pos + 13];
			}
			// Stays 32767 when no block matched.
			return best;
		}

		internal override void DecodeRow(int runCount, int[] runs, LineCandidate first, LineCandidate second)
		{
			// runs[0] must begin a start block; if the first 14 runs don't decode as one, nothing
			// is recorded.
			int code = DecodePair(runs, 0, 14, 18, -1, 256, 511);
			if (code >= 256 && code < 512)
			{
				digits.Clear();
				code -= 256;
				var barDigit = code / 16;
				var spaceDigit = code % 16;
				// A tie (10) is stored as 65535 so it stays distinct from the digits 0 to 9.
				if (barDigit == 10)
				{
					barDigit = 65535;
				}
				digits.Add(barDigit);
				if (spaceDigit == 10)
				{
					spaceDigit = 65535;
				}
				digits.Add(spaceDigit);
				var pos = 14;
				// Middle pairs take 10 runs each while more than 13 runs remain, and one failed
				// pair abandons the row. Example: 37 runs decode as 0..13 start, 14..23 pair,
				// 24..36 stop, giving six digits.
				for (; runCount - pos > 13; pos += 10)
				{
					code = DecodePair(runs, pos, 10, 14, -1, 0, 255);
					if (code < 0 || code >= 256)
					{
						return;
					}
					barDigit = code / 16;
					spaceDigit = code % 16;
					if (barDigit == 10)
					{
						barDigit = 65535;
					}
					digits.Add(barDigit);
					if (spaceDigit == 10)
					{
						spaceDigit = 65535;
					}
					digits.Add(spaceDigit);
				}
				// Only an exact 13-run remainder is tried as the stop block; any other remainder
				// adds no path.
				if (runCount - pos == 13)
				{
					code = DecodePair(runs, pos, 13, 18, -1, 512, 767);
					if (code >= 512 && code < 768)
					{
						code -= 512;
						barDigit = code / 16;
						spaceDigit = code % 16;
						if (barDigit == 10)
						{
							barDigit = 65535;
						}
						digits.Add(barDigit);
						if (spaceDigit == 10)
						{
							spaceDigit = 65535;
						}
						digits.Add(spaceDigit);
						// digits is a shared field, cleared at the top of each decode.
						FindOrAddPath(digits, first, second);
					}
				}
			}
		}

		/// <summary>
		/// The characters hold digit values 0 to 9, not ASCII, because Transform adds 48 only
		/// afterwards. Counting from the check digit leftwards, the digits weigh 3, 1, 3 and so on.
		/// Example: 1,2,3,4,5,7 gives 3*(5+3+1)+(4+2)+7 = 40, which passes.
		/// </summary>
		private bool VerifyChecksum(string value)
		{
			var oddSum = 0;
			var evenSum = 0;
			var check = value[value.Length - 1];
			for (var i = value.Length - 2; i >= 0; i -= 2)
			{
				oddSum += value[i];
			}
			for (var i = value.Length - 3; i >= 0; i -= 2)
			{
				evenSum += value[i];
			}
			return (oddSum * 3 + evenSum + check) % 10 == 0;
		}

		/// <summary>
		/// Returns bar*16 + space, plus 256 for a 14-run start block or 512 for a 13-run stop
		/// block, or -1 on failure. modules is the expected width in narrow modules (18 for 14 or
		/// 13 runs, 14 for 10), which matches wide elements of two modules.
		/// </summary>
		private int DecodePair(int[] runs, int start, int length, int modules, int total, int minCode, int maxCode)
		{
			int i;
			// -1 asks this method to sum the runs itself.
			if (total == -1)
			{
				total = 0;
				for (i = 0; i < length; i++)
				{
					total += runs[start + i];
				}
			}
			// unit is 1.5 narrow modules. Example: a total of 180 over 18 modules gives 540/36 =
			// 15, so any run under 5 or over 60 rejects the window.
			var unit = total * 3 / (modules * 2);
			int index, width;
			for (index = 0; index < length; index++)
			{
				width = runs[start + index];
				if (width < unit / 3)
				{
					return -1;
				}
				if (width > unit * 4)
				{
					return -1;
				}
			}
			int copyIndex;
			for (copyIndex = 0; copyIndex < length; copyIndex++)
			{
				widths[copyIndex] = runs[start + copyIndex];
				barPattern[copyIndex] = '0';
			}
			// The stop window has a third wide bar, the guard at index 10.
			var wideBars = (byte)(length != 13 ? 2 : 3);
			int maxWidth = 0;
			int round, maxIndex, barIndex;
			for (round = 0; round < wideBars; round++)
			{
				maxIndex = 0;
				maxWidth = 0;
				for (barIndex = 0; barIndex < length; barIndex += 2)
				{
					if (widths[barIndex] > maxWidth)
					{
						maxWidth = widths[barIndex];
						maxIndex = barIndex;
					}
				}
				// Setting -1 removes the chosen run from later rounds and from the tie test.
				widths[maxIndex] = -1;
				barPattern[maxIndex] = '1';
			}
			// After the loop maxWidth is the narrowest chosen wide bar. If another bar equals it,
			// wide and narrow can't be told apart and the bar digit becomes 10.
			var barTie = false;
			int tieIndex;
			for (tieIndex = 0; tieIndex < length; tieIndex += 2)
			{
				if (widths[tieIndex] == maxWidth)
				{
					barTie = true;
				}
			}
			int spaceRound, spaceMaxIndex, spaceIndex;
			for (spaceRound = 0; spaceRound < 2; spaceRound++)
			{
				spaceMaxIndex = 0;
				maxWidth = 0;
				for (spaceIndex = 1; spaceIndex < length; spaceIndex += 2)
				{
					if (widths[spaceIndex] > maxWidth)
					{
						maxWidth = widths[spaceIndex];
						spaceMaxIndex = spaceIndex;
					}
				}
				widths[spaceMaxIndex] = -1;
				barPattern[spaceMaxIndex] = '1';
			}
			var spaceTie = false;
			int spaceTieIndex;
			for (spaceTieIndex = 1; spaceTieIndex < length; spaceTieIndex += 2)
			{
				if (widths[spaceTieIndex] == maxWidth)
				{
					spaceTie = true;
				}
			}
			int guardIndex, shiftIndex;
			// The four start-guard runs must all be narrow. The pattern then shifts left by four,
			// so indices 0..9 hold the pair as for 10 and 13 runs.
			if (length == 14)
			{
				for (guardIndex = 0; guardIndex < 4; guardIndex++)
				{
					if (barPattern[guardIndex] != '0')
					{
						return -1;
					}
				}
				for (shiftIndex = 4; shiftIndex < 14; shiftIndex++)
				{
					barPattern[shiftIndex - 4] = barPattern[shiftIndex];
				}
			}
			else if (length == 13)
			{
				// The stop guard must read wide bar, narrow space, narrow bar.
				if (barPattern[10] != '1' || barPattern[11] != '0' || barPattern[12] != '0')
				{
					return -1;
				}
			}
			int splitIndex;
			// Even positions form the bar digit's five elements, odd positions the space digit's.
			for (splitIndex = 0; splitIndex < 10; splitIndex += 2)
			{
				barDigits[splitIndex / 2] = barPattern[splitIndex];
				spaceDigits[splitIndex / 2] = barPattern[splitIndex + 1];
			}
			var barKey = new string(barDigits);
			var spaceKey = new string(spaceDigits);
			int barDigit;
			if (barTie)
			{
				barDigit = 10;
			}
			else
			{
				if (!patternTable.Contains(barKey))
				{
					return -1;
				}
				barDigit = (int)patternTable[barKey];
			}
			int spaceDigit;
			if (spaceTie)
			{
				spaceDigit = 10;
			}
			else
			{
				if (!patternTable.Contains(spaceKey))
				{
					return -1;
				}
				spaceDigit = (int)patternTable[spaceKey];
			}
			// Example: bars "00110" (0) and spaces "10001" (1) give 1, or 257 in a start block.
			var code = barDigit * 16 + spaceDigit;
			if (length == 14)
			{
				code += 256;
			}
			else if (length == 13)
			{
				code += 512;
			}
			return code;
		}

		/// <summary>
		/// Returns null when a checksum is required and fails; otherwise each digit value becomes
		/// its ASCII digit, e.g. values 1, 2 give "12".
		/// </summary>
		internal override string Transform(string value)
		{
			if (useCheckSum && !VerifyChecksum(value))
			{
				return null;
			}
			var text = "";
			for (var i = 0; i < value.Length; i++)
			{
				var digit = (int)value[i];
				text = text + (char)(digit + 48);
			}
			return text;
		}
	}
}
