using System;
using System.Collections;
using System.Text;

namespace Barcodes
{
	/// <summary>
	/// PDF417 reader. ScanRow finds start (8 runs over 17 modules) and stop (9 runs over 18)
	/// patterns, which grow into lines that the base pairs. DecodeRow traces the rows between a
	/// start line and its stop line (or on from an unpaired start line), reads the row indicators
	/// and codewords of each trace and lets the traces vote per cell. The cells are corrected over
	/// GF(929) and handed on as values, which Transform turns into text.
	/// </summary>
	internal class Pdf417Reader : BarcodeDecoder
	{
		private const int StartPattern = 81111113;

		private const int StopPattern = 711311121;

		private static char[] MixedChars = "0123456789&\r\t,:#-.$/+%*=^".ToCharArray();

		private static char[] PunctuationChars = ";<>@[\\]_`~!\r\t,:\n-.$/\"|*()?{}'".ToCharArray();

		/// <summary>
		/// For each cluster (0, 3, 6) and codeword value 0..928, 12 bits giving the rank of its
		/// pattern among all patterns of that cluster, counted in the order BuildPatternIndex
		/// enumerates them.
		/// </summary>
		private static string PatternRanks =
			"AAABACADAEAFAGAHAJAMANAPASATAUAVAWAXAYAZAbAiAjAkAlAmAnAoApAuAvAwAxA0A3A4A5A6A7A8A9A+A/BBBCBDBEBFBHBJBKBLBMBNBOBPBQBRBSBT" +
			"BXBYBZBaBbBcBdBgBhBiBjBlBmBnBoBpBqBrBsBtBuBvBxBzB1B2B3B4B5B6B7B8B9B/CBCCCDCECFCHCJCKCLCMCNCOCPCQCRCSCTCUCVCXCYCZCaCbCcCd" +
			"CeCfChCjClCmCnCoCpCqCrCsCtCuCvCxCzC1C5C7C9C/DBIxIyIzI0I1I2I3I4I5I6I7I9JCJDJEJFJGJHJIJJJLJNJQJRJSJTJUJVJXJZJaJbJdDHDIDJDK" +
			"DLDMDNDODPDQDRDSDTDUJeJfJgDXJhJiJjDaDbDcDdJnJoJpDgDhDjJuJvJwDnJxJyJzDqDrDsDtJ2DvJ6J7DzJ8J9D1D2D3KAD5KBD6D7D8D9D+D/EAEBEC" +
			"EDEEEFEGEIKCKDKEEJKGKHEMKIEOKKEPKLKMESETKOKPKQKRKSEXKTKUEaEbKWEcKXKYKZKaEgKbEiKcEjEkElEmEnEoEpEqErEsEtEuEvEwKeKfKgExKhKi" +
			"KjE0E1E2E3KmKnE5E6E7KqKrE9KsKtE/FAFBKvFCFDFEFFFGFHFIFJFKFLFMFNKyKzK0FOK1K2FRFSK4FTK5FVK6K7FXFZFaFdFfFhLBLCFkFmFnOwOxOyOz" +
			"O0O2O3O4O5O6O8O+PAPBPCPDPEPFPGPHPIPKPMPNPOPPPQPSPTLILJLKLLLMLNLOLPLQLRLSLTLUPUPVPWLWPYPZLZPaLbPcLcLdPeLfPfLhPiPjPkLkPlLm" +
			"LnLoPoLpPpLrPrPsLtPtLvPuPvLxFzF0F1F2F3F4F5F6F7F8F9LyLzL0F/L1GBL3GCGDGEGFL6L7GHGIL9PwPxPyL+PzP0P1GLMBMCMDGOGPGQP5GRMGMHGT" +
			"P7P8P9MKP+P/GXMMMNGZGaQBMPQCMQQDGdMRGfGgGhGiGjGkGlGmGnMSMTMUGoMVGqGrGsMYGtMZGvMaGwQEQFQGMbQHQIGxMeMfQKG0G1QLG2MiQMMjQNQO" +
			"MkQPG6MmQQG8MnQRG+G/HAHBHCHDHEMpMqHFMrMsHHHIHJMuHKQSQTMvQUQVHLMxMyHNHOQXHPM0HQM1HRHSHUHWM4M5M6QaM7HbQdM+SpSsStSvSwSxSySz" +
			"S0S1S3S4S5S6S7S8S9S+S/TATBTCTDTEQfQgQhQiQjQlQmQnQoQpTFTGTHQrTIQtTKQuQvQwQxTNTOQzQ0TQTRTSQ3TTTUQ5Q6Q7TWTXQ9TYQ+NENFNGNHNI" +
			"NJNKNLNMQ/RANNRCRDNQNRRFNSRGNURHNVTZTaRITcRKNWRLRMTfNZNaTgNbRPThRQTiTjRRTkNfRTTlNhRUTmRVNjHpHqHrHsHtHuNkNlHvHwNnHxHyHzNp" +
			"H0RWRXNqRYRZH1NsNtH3H4RbH5NvH6TnToRcTpTqNwReRfH7NyNzTsH9H+RhH/TtRiTuN2RjIBN3ICIDIEIFIGN4N5IHIIIJN7IKRkRlN8RmILN+RnINN/IO" +
			"TvTwRoRpOARqTyIPOCRrIRODISRsITIVIWIXOHIYIZRvOJIaIbVEVHVIVKVMVOVQVSVUVVVWVXT2T5T6T7T8T9T+VYVZT/UAVcUCUDUEUFUGVgUHVhViUIUJ" +
			"UKVkULVlUMRzR1R3R4UNR5R6UQR7R8R9USR+VmUTVoVpR/UVVqSBUXVrSDUYVsUZVtSFUaSGOOOQORSHOSOTOUSKOVUbUcSLSMOWSNUeOYSOOZVuVvUfUgSP" +
			"UhVxOaSRUiOcSSVyUjSTOeIhIiOfIjOgIkSUOhSVIlOiImUkSWUlOjSXInAAABACADAEAFAGAHAIAJAKALAMANAOAPAQARASATAUAVAWAXAYAZAaAbAcAdAe" +
			"AfAgAhAiAjAkAlAmAnAoApAqArAsAtAuAvAwAxAyAzA0A1A3A4A5A6A7A8A9A+BABBBCBDBEBFBGBHBIBJBKBLBMBNBOBPBQBRBSBTBUBVBWBXBYBZBaBbBc" +
			"BdBeBfBgBhBiBjBkBlBmBnBoBpBqBrBsBtBuBvBwBxByB0B1B2B3B4B5B6B7B8B9B+B/CACBCCCDCECFCGCHCICJCKCLCMCNCOCPCQCRCSCTCUCVCWCXCYCZ" +
			"CaCbCcCdCeCfCgChCiCjCkClCmCnCoCpCqCrCsCtCuCvCwCxCyCzC0C1C2C3C4C5C6C7C8C9C+C/DADBDCDDDEDFDGDHDIDJDKDLDMDNDODQDRDSDTDUDVHE" +
			"HFHGHHHIHJHKHLHMHNHOHPHQHRHSHTHUHVHWHXHYHZHaHbHcHdHeHfHgHhHiHjHkHlHmHnHoHpHqHrHsHtHuHvHwHxHyH0H1H2H3H4H5H6H7DZDaDYDcDdDb" +
			"DfDgDeDiDjH8H9H+DkH/DmDnDoICDpIDDrIEDsIFIGIHDtIIIJDwDxILDyIMD0IND1IOIPIQD2IRISD5D6IUD7IVD9IWD+IXIYIZD/IaIbECEDIdEEIeEGIf" +
			"IgIhEIIiEKIjELIkENEOEMEQEREPETESEUIlImEVInIoEXEYEZIqEaIrIsEbItIuEdEeEfIwEgIxIyEhIzI0EjEkElI2EmI3I4EnI5I6EpEqErI8EsI9EtI+" +
			"EuEwExEvEzEyE0I/JAE1E2E3JCE4JDJEE5JFE7JGE8JHJIE9E+E/JKFAJLJMFBJNFDJOFEJPFFFHFGFIJQFJJRFKJSFLJTFMJUFNJVFOJWFPJXFQFRJYFSJZ" +
			"FTJaFULYLZLaLbLcLdLeLfLgLhLiLjLkLlLmLnLoLpLqLrLsLtLuLvLwLxLyLzL0L1L2L3L4L5L6L7L8L9L+L/MAJdJeJcJgJhJfJjJiJkMBMCJlMDMEJnJo" +
			"JpMGJqMHMIJrMJMKJtJuJvMMJwMNMOJxMPMQJzJ0J1MSJ2MTMUJ3MVMWJ5J6J7MYJ8MZJ9MaJ+FYFWFXFbFZFaFdFcFeKAKBJ/FgFhFfKCFjKEFiFkMbMcKF" +
			"MdFlFmMeFnKIFoMfMgKJMhFpKLMiFrKMFsMjMkKNMlFtKPMmFvKQFwMnMoKRMpFxKTMqFzKUF0MrKVF3F1F2F5F4F6KXKWF8KYF7F9MsKZMtF+KaF/MuKbMv" +
			"GAKcGBMwKdMxGCKeGDMyKfMzGEKgGFGHGGGIKhGJM0KiGKM1KjGLM2KkGMM3KlGNGONxNyNzN0N1N2N3N4N5N6N7N8N9N+N/OAOBOCODOEOFOGOHOIOJOKM5" +
			"M6M4M8M7M9OLOMM+ONNAOONBOPOQNCORNEOSNFOTOUNGOVNIOWNJOXOYNKOZNMOaNNObNOKoKmKnKqKpKrNQNPKtNRKsKuOcNSOdKvNTKwOeNUOfKxNVKyOg" +
			"NWOhKzNXK0OiNYOjK1NZK2GPGQGRGSGTGUK4K3GWGVK5GXNaK6GYOkNbK7GZOlNcK8GaOmNdK9GbOnNeK+GcGdGeGfK/GgGhGiGjO8O+O/PAPBPCPDPEPFPG" +
			"PHPIPJPKPLPMOpOoOqPNOrPOOsPPOtPQOuPROvPSOwPTOxPUOyNgNfNhOzNiPVO0NjPWO1NkPXO2NlPYO3NmLALBLCLDNnLEGkGlGmGnGoGpLFGqLGGrGsGt" +
			"GuGvLHGwGxGyGzPgPhPiPjPkPlPaPnPbPoPcPpPdO4NoNpLILJLKLLNqLMG0G1G2G3G4G5LNG6LOG7G8G9G+G/LPHAHBHCO5NrNsLQLRLSLTNtLULVLWAAAB" +
			"ACADAEAFAGAHAIAJAKAPANAOASAQARAVATAUAXAWAaAbAZAdAeAcAgAfAhAiAjAkAlAmAnAoApAqArAsAtAuAvAwAxAyA0A1A2A3A4A5A6A7A8A9A+BCBABB" +
			"BFBDBEBHBGBIBKBLBJBNBMBOBPBQBRBSBTBUBVBWBXBYBZBaBbBcBdBeBfBgBhBiBjBmBkBlBoBnBpBrBqBsBtBuBvBwBxByBzB0B1B2B3B4B6B5B7B8B9B+" +
			"CACBCCCDCECFCGHEHFHGHHHIHJHKHLHMHNHOHSHQHRHVHTHUHXHWHYHaHbHZHdHcHeHfHgHhHiHjHkHlHmHnHoHpHqCHCICJCKCLCMCNCOCPCQCRCSCTCUHr" +
			"HsHtCVHuHvCYCZHxCaHyCcHzCdH2H0H1CgH4CeH3CiChH5CjH7H6ClH8CkCmH9CnH+CoH/CpIACqIBICCrCsCtCuCvCwCxCyCzC0C1C2IDIEC3IFIGC5C6C7" +
			"IIC8IKIJC+C9ILC/IMDAINDBIODCIPDDDEDFDGDHDIDJDKDLIQIRDMISDOITDPIUDQDRDSDTDUDVDWIVDXIWDYDZDaDbDcIXDdDeDfLYLZLaLbLcLdLeLfLg" +
			"LjLhLiLlLkLmLoLnLpLqLrLsLtLuLvIYIZIaIbIcIdIeIfIgIhIiIjLwLxIkLyLzImInIoL1IpL3L2IrIqL4IsL5ItL6IuL7IvL8DgDhDiDjDkDlDmDnDoDp" +
			"DqDrDsDtIwIxIyDuIzI0DxDyI2DzI3D1I4D2L9L+I5L/D3I7MAD5I8D6MBI9D7D8D9D+D/EAEBECEDEEEFEGEHI+I/EIJAJBEKELEMJDENMCJEMDEOJFEPEQ" +
			"ERESETEUEVEWEXEYJGJHEZJIEbJJEcMEJKEdEeEfEgEhEiEjJLEkJMElEmEnEoEpJNEqErEsNxNyNzN0N1N2N3N5N6N7N8N9MFMGMHMIMJMKMLMMMNN+N/MO" +
			"OAMQOBMROCMSJOJPJQJRJSJTJUJVJWJXJYJZMTMUJaMVMWJcMXJeMYJfODMZOEJgMaJhEtEuEvEwExEyEzE0E1E2E3E4E5E6JiJjJkE7JlJmE+E/JoFAJpFC" +
			"JqFDMbMcJrMdFEJtMeFGJuFHOFMfJvFIFJFKFLFMFNFOFPFQFRFSFTFUJwJxFVJyJzFXFYFZJ1FaMgJ2MhFbJ3FcFdFeFfFgFhFiFjFkFlJ4J5FmJ6FoJ7Fp" +
			"MiJ8FqFrFsFtFuFvFwJ9FxJ+FyFzF0F1F2J/F3O8O9O+O/PAOGOHOIOJOKOLPBOMPCONMjMkMlMmMnMoMpMqMrOOOPMsOQMuORMvPDOSMwKAKBKCKDKEKFKG" +
			"KHKIKJKKKLMxMyKMMzM0KOKPKQM2KROTM3OUKSM4KTF6F7F8F9F+F/GAGBGCKUKVKWGDKXKYGGGHKaGIKbGKKcGLM5M6KdM7GMKfM8GOKgGPOVM9KhGQGRGS" +
			"GTGUGVGWKiKjGXKkKlGZGaGbKnGcM+KoM/GdKpGeGfGgGhGiKqKrGjKsGlKtGmNAKuGnGoGpKvGqKwGrPePfPEPFPGPHPgPIOWOXOYOZOaObPJOcPKOdNBNC" +
			"NDNENFNGNHNINJOeOfNKNLNMOhNNPLOiNOKyKzK0K1K2K3NPNQK4K5NSK6NTK8NUK9OjNVOkK+NWK/GuGvGwGxLALBGyLCG0LDG1NXNYLENZG2LGNaG4LHG5" +
			"OlNbLIG6G7G8LJG9LKG+NcLLNdG/LMHAHBLNHCNeLOHDPhPiPMPNPOPPPjPQOmOnOoOpOqOrPROsPSOtNfNgNhNiOuOvNjNkNlOxNmPTOyNnLPLQNoLRNpLS" +
			"OzNqO0LTNrLULVNsLWO1NtLXPkPlPUPVPWPXPmPYO2O3PZO4PaO5NuA=";

		/// <summary>
		/// Module widths of a codeword as eight decimal digits -> codeword value. The cluster
		/// follows from the widths themselves.
		/// </summary>
		private static Hashtable patternIndex;

		/// <summary>
		/// Powers of 3, the generator of GF(929).
		/// </summary>
		private static int[] powers;

		private Tracer tracer;

		private int[] traceRuns;

		/// <summary>
		/// Votes per cell: key row * 64 + column, value a table of codeword value -> count.
		/// </summary>
		private Hashtable cells;

		/// <summary>
		/// Votes of the row indicators for (rows - 1) / 3, level * 3 + (rows - 1) % 3 and
		/// columns - 1.
		/// </summary>
		private int[][] indicatorVotes;

		static Pdf417Reader()
		{
			powers = new int[929];
			powers[0] = 1;
			for (int i = 1; i < 929; i++)
			{
				powers[i] = powers[i - 1] * 3 % 929;
			}
			BuildPatternIndex();
		}

		public Pdf417Reader()
		{
			this.Symbology = 10;
		}

		/// <summary>
		/// Lists, per cluster, every pattern of eight widths 1..6 over 17 modules: widths two to
		/// six count up like digits (the second slowest), and for each of those the first width and
		/// then the seventh count up. PatternRanks picks each value's pattern from that list.
		/// </summary>
		private static void BuildPatternIndex()
		{
			byte[] packed = Convert.FromBase64String(PatternRanks);
			patternIndex = new Hashtable();
			int[] widths = new int[8];
			for (int cluster = 0; cluster < 3; cluster++)
			{
				ArrayList patterns = new ArrayList();
				for (int middle = 0; middle < 7776; middle++)
				{
					int rest = middle;
					int sum = 0;
					for (int k = 5; k >= 1; k--)
					{
						widths[k] = rest % 6 + 1;
						rest /= 6;
						sum += widths[k];
					}
					for (widths[0] = 1; widths[0] <= 6; widths[0]++)
					{
						for (widths[6] = 1; widths[6] <= 6; widths[6]++)
						{
							widths[7] = 17 - sum - widths[0] - widths[6];
							if (widths[7] >= 1 && widths[7] <= 6 && ClusterOf(widths) == cluster)
							{
								int key = 0;
								for (int k = 0; k < 8; k++)
								{
									key = key * 10 + widths[k];
								}
								patterns.Add(key);
							}
						}
					}
				}
				for (int value = 0; value < 929; value++)
				{
					int bit = (cluster * 929 + value) * 12;
					int rank = ((packed[bit >> 3] << 8 | packed[(bit >> 3) + 1]) >> (4 - (bit & 7))) & 4095;
					patternIndex[patterns[rank]] = value;
				}
			}
		}

		/// <summary>
		/// Cluster number 0, 1 or 2 (the standard's 0, 3 and 6) from bar widths: (b1 - b2 + b3 -
		/// b4) mod 9 over the four bars, divided by 3; -1 when that is not a cluster.
		/// </summary>
		private static int ClusterOf(int[] widths)
		{
			int cluster = ((widths[0] - widths[2] + widths[4] - widths[6]) % 9 + 9) % 9;
			return cluster % 3 == 0 ? cluster / 3 : -1;
		}

		private static int ClusterOfKey(int key)
		{
			int[] widths = new int[8];
			for (int k = 7; k >= 0; k--)
			{
				widths[k] = key % 10;
				key /= 10;
			}
			return ClusterOf(widths);
		}

		internal void Prepare(Tracer tracer, int[] runs)
		{
			this.tracer = tracer;
			this.traceRuns = runs;
		}

		internal override bool UsesChecksum()
		{
			return true;
		}

		internal override double GetPrimaryGapRatio()
		{
			return 0.0;
		}

		internal override double GetSecondaryGapRatio()
		{
			return 0.0;
		}

		/// <summary>
		/// A traced row holds start, row indicators, data codewords and stop: 17 + 8n runs. Gives
		/// the number of codewords n (at least three), or -1.
		/// </summary>
		internal override int ComputeIndex(int runCount)
		{
			if (runCount >= 41 && (runCount - 17) % 8 == 0)
			{
				return (runCount - 17) / 8;
			}
			return -1;
		}

		/// <summary>
		/// Registers start patterns (primary) preceded by two modules of space and stop patterns
		/// (secondary) followed by two modules of space or the line end. Bars are at odd indices.
		/// Returns the narrowest pattern width, or 32767 when none was found.
		/// </summary>
		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int threshold)
		{
			int best = 32767;
			for (int i = 1; i + 8 <= runCount; i += 2)
			{
				int width = 0;
				for (int k = 0; k < 8; k++)
				{
					width += runs[i + k];
				}
				if ((i == 1 || runs[i - 1] * 17 >= width * 2) && MatchPattern(runs, i, 8, 17, StartPattern))
				{
					this.FindOrAddBlock(x, y, runs, i, 8, angle, this.Symbology, true, threshold);
					if (width < best)
					{
						best = width;
					}
				}
				if (i + 9 <= runCount)
				{
					width += runs[i + 8];
					if ((i + 9 == runCount || runs[i + 9] * 18 >= width * 2) && MatchPattern(runs, i, 9, 18, StopPattern))
					{
						this.FindOrAddBlock(x, y, runs, i, 9, angle, this.Symbology, false, threshold);
						if (width < best)
						{
							best = width;
						}
					}
				}
			}
			return best;
		}

		private static bool MatchPattern(int[] runs, int start, int length, int modules, int pattern)
		{
			return MatchWidths(runs, start, length, modules, false) == pattern || MatchWidths(runs, start, length, modules, true) == pattern;
		}

		/// <summary>
		/// Rounds each run to whole modules, carrying the rounding error on to the next run
		/// (backwards when reverse is set), and gives the widths as decimal digits; -1 when the runs
		/// are narrower than a pixel per module or a width exceeds 9.
		/// </summary>
		private static int MatchWidths(int[] runs, int start, int length, int modules, bool reverse)
		{
			int total = 0;
			for (int i = 0; i < length; i++)
			{
				total += runs[start + i];
			}
			if (total < modules)
			{
				return -1;
			}
			int[] widths = new int[length];
			int carry = 0;
			for (int n = 0; n < length; n++)
			{
				int i = reverse ? length - 1 - n : n;
				int scaled = runs[start + i] * modules + carry;
				int width = (scaled + total / 2) / total;
				if (width < 1)
				{
					width = 1;
				}
				carry = scaled - width * total;
				widths[i] = width;
			}
			int key = 0;
			for (int i = 0; i < length; i++)
			{
				if (widths[i] > 9)
				{
					return -1;
				}
				key = key * 10 + widths[i];
			}
			return key;
		}

		/// <summary>
		/// The width key of the codeword whose eight runs are in widths, or -1 when it is not
		/// about 17 modules wide or neither rounding gives a codeword. A closing space longer than
		/// six modules (running into a blank stretch) is first cut back to fill the 17 modules.
		/// </summary>
		private static int ReadCodeword(int[] widths, double module)
		{
			int total = 0;
			for (int i = 0; i < 7; i++)
			{
				total += widths[i];
			}
			if (widths[7] > module * 6.5)
			{
				widths[7] = Math.Max(1, (int)Math.Round(module * 17.0 - total));
			}
			total += widths[7];
			if (Math.Abs(total - module * 17.0) >= module * 3.0)
			{
				return -1;
			}
			int key = MatchWidths(widths, 0, 8, 17, false);
			if (key > 0 && patternIndex.Contains(key))
			{
				return key;
			}
			key = MatchWidths(widths, 0, 8, 17, true);
			if (key > 0 && patternIndex.Contains(key))
			{
				return key;
			}
			return -1;
		}

		/// <summary>
		/// Traces rows across the symbol square to the start line, from two modules before it to
		/// two modules past the stop line (or 34 codewords on when the line is its own partner),
		/// into the run buffer given to Prepare, then solves the votes and adds a path with the
		/// data codewords. The count and runs passed in are not used.
		/// </summary>
		internal override void DecodeRow(int count, int[] runs, LineCandidate first, LineCandidate second)
		{
			this.cells = new Hashtable();
			this.indicatorVotes = new int[][] { new int[30], new int[30], new int[30] };
			int angle = first.GetAngle();
			bool vertical = angle == 90 || angle == 270;
			double module = first.GetSize() / 17.0;
			if (module < 1.0)
			{
				module = 1.0;
			}
			double slope = first.GetSlope();
			double intercept = first.GetIntercept();
			double norm = Math.Sqrt(slope * slope + 1.0);
			// Unit vector across the rows, turned to point the way the line was scanned.
			double acrossX = vertical ? 1.0 / norm : -slope / norm;
			double acrossY = vertical ? -slope / norm : 1.0 / norm;
			int sign = (angle == 90 || angle == 180) ? 1 : -1;
			if ((vertical ? acrossX : acrossY) * sign < 0)
			{
				acrossX = -acrossX;
				acrossY = -acrossY;
			}
			int from = (int)(vertical ? first.GetStartPoint().Y : first.GetStartPoint().X);
			int to = (int)(vertical ? first.GetEndPoint().Y : first.GetEndPoint().X);
			if (from > to)
			{
				int swap = from;
				from = to;
				to = swap;
			}
			double margin = module * 2.0;
			double[] far = null;
			for (int position = from; position <= to; position++)
			{
				double x = vertical ? slope * position + intercept : position;
				double y = vertical ? position : slope * position + intercept;
				double reach = module * 34.0 * 17.0;
				if (second != first)
				{
					double otherSlope = second.GetSlope();
					double otherIntercept = second.GetIntercept();
					double denominator = vertical ? acrossX - otherSlope * acrossY : acrossY - otherSlope * acrossX;
					if (Math.Abs(denominator) < 1e-6)
					{
						continue;
					}
					reach = vertical ? (otherSlope * y + otherIntercept - x) / denominator : (otherSlope * x + otherIntercept - y) / denominator;
					if (reach <= 0.0)
					{
						continue;
					}
				}
				int x1 = (int)Math.Round(x - acrossX * margin);
				int y1 = (int)Math.Round(y - acrossY * margin);
				int x2 = (int)Math.Round(x + acrossX * (reach + margin));
				int y2 = (int)Math.Round(y + acrossY * (reach + margin));
				int runCount = this.tracer.TraceLine(x1, y1, x2, y2, this.traceRuns, first.GetGroup(), second.GetGroup());
				double reached = this.ReadRow(this.traceRuns, runCount);
				if (reached > 0.0)
				{
					if (far == null)
					{
						far = new double[4];
						far[0] = x1 + (x2 - x1) * reached;
						far[1] = y1 + (y2 - y1) * reached;
					}
					far[2] = x1 + (x2 - x1) * reached;
					far[3] = y1 + (y2 - y1) * reached;
				}
			}
			ArrayList data = this.Solve();
			if (data != null)
			{
				// An unpaired start line gets as partner the line where its rows were read to.
				if (second == first && far != null)
				{
					second = new LineCandidate(first, new ScanLine(far[0], far[1], far[2], far[3]), first.GetGroup());
				}
				this.FindOrAddPath(data, first, second);
			}
		}

		/// <summary>
		/// Reads one traced row (dark runs at even indices): the start pattern among the first
		/// runs, then codewords 17 modules apart, each starting at the dark run nearest to where it
		/// is expected, until the stop pattern, the end or four misses in a row. The row number
		/// comes from the left row indicator, else from the right one when the stop was seen.
		/// Returns how far along the trace the row was read (0..1), or -1 when it was not used.
		/// </summary>
		private double ReadRow(int[] runs, int count)
		{
			int[] offsets = new int[count + 1];
			for (int i = 0; i < count; i++)
			{
				offsets[i + 1] = offsets[i] + runs[i];
			}
			int start = -1;
			for (int i = 0; i <= 6 && i + 8 <= count; i += 2)
			{
				if (runs[i] > 0 && MatchPattern(runs, i, 8, 17, StartPattern))
				{
					start = i;
					break;
				}
			}
			if (start < 0)
			{
				return -1.0;
			}
			double module = (offsets[start + 8] - offsets[start]) / 17.0;
			double expected = offsets[start + 8];
			int[] values = new int[34];
			int[] clusters = new int[34];
			int[] widths = new int[8];
			int slots = 0;
			int misses = 0;
			bool stopped = false;
			int next = start + 8;
			int end = offsets[next];
			while (slots < 34 && misses < 4)
			{
				int best = -1;
				double bestDistance = module * 2.0;
				for (int j = next; j < count; j += 2)
				{
					double distance = Math.Abs(offsets[j] - expected);
					if (distance < bestDistance)
					{
						bestDistance = distance;
						best = j;
					}
					else if (offsets[j] > expected)
					{
						break;
					}
				}
				if (best < 0 ? expected >= offsets[count] : best + 8 > count)
				{
					break;
				}
				if (best >= 0 && best + 9 <= count && Math.Abs(offsets[best + 9] - offsets[best] - module * 18.0) < module * 3.0 && MatchPattern(runs, best, 9, 18, StopPattern))
				{
					stopped = true;
					end = offsets[best + 9];
					break;
				}
				int key = -1;
				if (best >= 0)
				{
					Array.Copy(runs, best, widths, 0, 8);
					key = ReadCodeword(widths, module);
				}
				if (key > 0)
				{
					values[slots] = (int)patternIndex[key];
					clusters[slots] = ClusterOfKey(key);
					expected = offsets[best + 7] + widths[7];
					end = (int)expected;
					next = best + 8;
					misses = 0;
				}
				else
				{
					values[slots] = -1;
					clusters[slots] = -1;
					expected += module * 17.0;
					misses++;
				}
				slots++;
			}
			int row = -1;
			int cluster = -1;
			if (slots > 0 && values[0] >= 0)
			{
				cluster = clusters[0];
				row = values[0] / 30 * 3 + cluster;
			}
			int right = stopped ? slots - 1 : -1;
			if (right > 0 && values[right] >= 0)
			{
				int rightRow = values[right] / 30 * 3 + clusters[right];
				if (row < 0)
				{
					row = rightRow;
					cluster = clusters[right];
				}
				else if (rightRow != row)
				{
					return -1.0;
				}
			}
			if (row < 0)
			{
				return -1.0;
			}
			// The left indicator of cluster 0 gives the rows, cluster 3 the level and cluster 6 the
			// columns; the right one gives the same three turned by one.
			if (values[0] >= 0)
			{
				this.indicatorVotes[cluster][values[0] % 30]++;
			}
			if (right > 0 && values[right] >= 0)
			{
				this.indicatorVotes[(cluster + 2) % 3][values[right] % 30]++;
			}
			int last = stopped ? slots - 2 : slots - 1;
			for (int s = 1; s <= last; s++)
			{
				if (clusters[s] == cluster)
				{
					int cell = row * 64 + s - 1;
					Hashtable votes = (Hashtable)this.cells[cell];
					if (votes == null)
					{
						votes = new Hashtable();
						this.cells[cell] = votes;
					}
					votes[values[s]] = (votes.Contains(values[s]) ? (int)votes[values[s]] : 0) + 1;
				}
			}
			return (double)end / offsets[count];
		}

		private static int MostVoted(int[] votes)
		{
			int best = -1;
			for (int i = 0; i < votes.Length; i++)
			{
				if (votes[i] > 0 && (best < 0 || votes[i] > votes[best]))
				{
					best = i;
				}
			}
			return best;
		}

		/// <summary>
		/// Builds the codeword matrix from the most voted value of each cell, corrects it and gives
		/// the data codewords after the length descriptor, or null when it cannot be read.
		/// </summary>
		private ArrayList Solve()
		{
			int rowThird = MostVoted(this.indicatorVotes[0]);
			int levelRows = MostVoted(this.indicatorVotes[1]);
			int columns = MostVoted(this.indicatorVotes[2]) + 1;
			if (rowThird < 0 || levelRows < 0 || columns < 1)
			{
				return null;
			}
			int rows = rowThird * 3 + levelRows % 3 + 1;
			int ecCount = 2 << (levelRows / 3);
			int total = rows * columns;
			if (rows < 3 || total > 928 || total <= ecCount)
			{
				return null;
			}
			int[] codewords = new int[total];
			int missing = 0;
			for (int row = 0; row < rows; row++)
			{
				for (int column = 0; column < columns; column++)
				{
					Hashtable votes = (Hashtable)this.cells[row * 64 + column];
					if (votes == null)
					{
						missing++;
						continue;
					}
					int bestCount = 0;
					foreach (DictionaryEntry entry in votes)
					{
						if ((int)entry.Value > bestCount)
						{
							bestCount = (int)entry.Value;
							codewords[row * columns + column] = (int)entry.Key;
						}
					}
				}
			}
			if (missing * 2 > ecCount || Correct(codewords, ecCount) < 0)
			{
				return null;
			}
			int length = codewords[0];
			if (length < 1 || length > total - ecCount)
			{
				return null;
			}
			ArrayList data = new ArrayList();
			for (int i = 1; i < length; i++)
			{
				data.Add(codewords[i]);
			}
			return data;
		}

		/// <summary>
		/// Reed-Solomon over GF(929) with roots 3^1..3^ecCount; the first codeword is the highest
		/// power. Corrects in place and returns the number of errors, or -1 when there are more
		/// than ecCount / 2.
		/// </summary>
		private static int Correct(int[] codewords, int ecCount)
		{
			int n = codewords.Length;
			int[] syndromes = new int[ecCount];
			bool clean = true;
			for (int j = 0; j < ecCount; j++)
			{
				syndromes[j] = Evaluate(codewords, powers[j + 1]);
				if (syndromes[j] != 0)
				{
					clean = false;
				}
			}
			if (clean)
			{
				return 0;
			}
			// Berlekamp-Massey gives the error locator.
			int[] locator = new int[ecCount + 1];
			int[] previous = new int[ecCount + 1];
			locator[0] = 1;
			previous[0] = 1;
			int degree = 0;
			int shift = 1;
			int lastDiscrepancy = 1;
			for (int step = 0; step < ecCount; step++)
			{
				int discrepancy = syndromes[step];
				for (int i = 1; i <= degree; i++)
				{
					discrepancy = (discrepancy + locator[i] * syndromes[step - i]) % 929;
				}
				if (discrepancy == 0)
				{
					shift++;
					continue;
				}
				int factor = discrepancy * Inverse(lastDiscrepancy) % 929;
				int[] saved = (int[])locator.Clone();
				for (int i = 0; i + shift <= ecCount; i++)
				{
					locator[i + shift] = (locator[i + shift] + 929 - factor * previous[i] % 929) % 929;
				}
				if (2 * degree <= step)
				{
					degree = step + 1 - degree;
					previous = saved;
					lastDiscrepancy = discrepancy;
					shift = 1;
				}
				else
				{
					shift++;
				}
			}
			if (degree * 2 > ecCount)
			{
				return -1;
			}
			int[] evaluator = new int[ecCount];
			for (int i = 0; i < ecCount; i++)
			{
				for (int j = 0; j <= i && j <= degree; j++)
				{
					evaluator[i] = (evaluator[i] + locator[j] * syndromes[i - j]) % 929;
				}
			}
			// Chien search over the positions, Forney for the values.
			int found = 0;
			for (int i = 0; i < n; i++)
			{
				int inverse = powers[(928 - (n - 1 - i) % 928) % 928];
				if (EvaluateLow(locator, degree, inverse) != 0)
				{
					continue;
				}
				int derivative = 0;
				int power = 1;
				for (int k = 1; k <= degree; k++)
				{
					derivative = (derivative + k * locator[k] % 929 * power) % 929;
					power = power * inverse % 929;
				}
				if (derivative == 0)
				{
					return -1;
				}
				int magnitude = EvaluateLow(evaluator, ecCount - 1, inverse) * Inverse(derivative) % 929;
				codewords[i] = (codewords[i] + magnitude) % 929;
				found++;
			}
			if (found != degree)
			{
				return -1;
			}
			for (int j = 0; j < ecCount; j++)
			{
				if (Evaluate(codewords, powers[j + 1]) != 0)
				{
					return -1;
				}
			}
			return found;
		}

		/// <summary>
		/// Value at x of the polynomial whose first coefficient is the highest power.
		/// </summary>
		private static int Evaluate(int[] coefficients, int x)
		{
			int result = 0;
			for (int i = 0; i < coefficients.Length; i++)
			{
				result = (result * x + coefficients[i]) % 929;
			}
			return result;
		}

		/// <summary>
		/// Value at x of the polynomial whose first coefficient is the constant term.
		/// </summary>
		private static int EvaluateLow(int[] coefficients, int degree, int x)
		{
			int result = 0;
			for (int i = degree; i >= 0; i--)
			{
				result = (result * x + coefficients[i]) % 929;
			}
			return result;
		}

		private static int Inverse(int value)
		{
			// 929 is prime, so value^927 is the inverse.
			int result = 1;
			int power = value % 929;
			for (int exponent = 927; exponent > 0; exponent >>= 1)
			{
				if ((exponent & 1) != 0)
				{
					result = result * power % 929;
				}
				power = power * power % 929;
			}
			return result;
		}

		/// <summary>
		/// Turns data codewords into text: text compaction (the start mode, and after 900), byte
		/// compaction after 901 or 924, a single byte after 913 and numeric compaction after 902.
		/// ECI values are skipped and a macro block ends the data. Gives null for a bad codeword.
		/// </summary>
		internal override string Transform(string values)
		{
			if (values == null)
			{
				return null;
			}
			int[] codewords = new int[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				codewords[i] = values[i];
			}
			StringBuilder text = new StringBuilder();
			int index = 0;
			while (index < codewords.Length)
			{
				int code = codewords[index];
				if (code < 900)
				{
					index = TextCompaction(codewords, index, text);
					continue;
				}
				index++;
				switch (code)
				{
					case 900:
						index = TextCompaction(codewords, index, text);
						break;
					case 901:
					case 924:
						index = ByteCompaction(code, codewords, index, text);
						break;
					case 902:
						index = NumericCompaction(codewords, index, text);
						if (index < 0)
						{
							return null;
						}
						break;
					case 913:
						if (index < codewords.Length)
						{
							text.Append((char)codewords[index++]);
						}
						break;
					case 925:
					case 927:
						index++;
						break;
					case 926:
						index += 2;
						break;
					case 921:
						break;
					case 922:
					case 923:
					case 928:
						return text.ToString();
					default:
						return null;
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Each codeword below 900 holds two values 0..29, read through the alpha, lower, mixed and
		/// punctuation tables with their latches and one-value shifts; 913 inside carries one byte.
		/// Starts in alpha and stops before any other codeword of 900 or more.
		/// </summary>
		private static int TextCompaction(int[] codewords, int index, StringBuilder text)
		{
			int mode = 0;
			int shift = -1;
			while (index < codewords.Length)
			{
				int code = codewords[index];
				if (code >= 900)
				{
					if (code != 913)
					{
						break;
					}
					index++;
					if (index < codewords.Length)
					{
						text.Append((char)codewords[index++]);
					}
					continue;
				}
				index++;
				TextValue(code / 30, ref mode, ref shift, text);
				TextValue(code % 30, ref mode, ref shift, text);
			}
			return index;
		}

		/// <summary>
		/// Modes and shifts: 0 alpha, 1 lower, 2 mixed, 3 punctuation; shift -1 is none.
		/// </summary>
		private static void TextValue(int value, ref int mode, ref int shift, StringBuilder text)
		{
			int table = shift >= 0 ? shift : mode;
			bool shifted = shift >= 0;
			shift = -1;
			switch (table)
			{
				case 0:
				case 1:
					if (value < 26)
					{
						text.Append((char)((table == 0 ? 'A' : 'a') + value));
					}
					else if (value == 26)
					{
						text.Append(' ');
					}
					else if (shifted)
					{
						return;
					}
					else if (value == 27)
					{
						if (table == 0)
						{
							mode = 1;
						}
						else
						{
							shift = 0;
						}
					}
					else if (value == 28)
					{
						mode = 2;
					}
					else
					{
						shift = 3;
					}
					break;
				case 2:
					if (value < 25)
					{
						text.Append(MixedChars[value]);
					}
					else if (value == 25)
					{
						mode = 3;
					}
					else if (value == 26)
					{
						text.Append(' ');
					}
					else if (value == 27)
					{
						mode = 1;
					}
					else if (value == 28)
					{
						mode = 0;
					}
					else
					{
						shift = 3;
					}
					break;
				default:
					if (value < 29)
					{
						text.Append(PunctuationChars[value]);
					}
					else
					{
						mode = 0;
					}
					break;
			}
		}

		/// <summary>
		/// Groups of five codewords carry six bytes in base 900. After 901 the last one to five
		/// codewords carry one byte each; after 924 every full group is a six-byte group.
		/// </summary>
		private static int ByteCompaction(int mode, int[] codewords, int index, StringBuilder text)
		{
			int begin = index;
			while (index < codewords.Length && codewords[index] < 900)
			{
				index++;
			}
			int count = index - begin;
			int groups = mode == 924 ? count / 5 : (count - 1) / 5;
			int position = begin;
			for (int g = 0; g < groups; g++)
			{
				long value = 0;
				for (int k = 0; k < 5; k++)
				{
					value = value * 900 + codewords[position++];
				}
				for (int b = 5; b >= 0; b--)
				{
					text.Append((char)((value >> (8 * b)) & 255));
				}
			}
			while (position < index)
			{
				text.Append((char)(codewords[position++] & 255));
			}
			return index;
		}

		/// <summary>
		/// Groups of up to 15 codewords form a base-900 number whose decimal digits follow a
		/// leading 1. Returns -1 when a group lacks the leading 1.
		/// </summary>
		private static int NumericCompaction(int[] codewords, int index, StringBuilder text)
		{
			while (index < codewords.Length && codewords[index] < 900)
			{
				// Little-endian base-1000 digits.
				int[] digits = new int[16];
				int used = 1;
				for (int count = 0; count < 15 && index < codewords.Length && codewords[index] < 900; count++)
				{
					int carry = codewords[index++];
					for (int d = 0; d < used; d++)
					{
						int product = digits[d] * 900 + carry;
						digits[d] = product % 1000;
						carry = product / 1000;
					}
					while (carry > 0)
					{
						digits[used++] = carry % 1000;
						carry /= 1000;
					}
				}
				StringBuilder number = new StringBuilder(digits[used - 1].ToString());
				for (int d = used - 2; d >= 0; d--)
				{
					number.Append(digits[d].ToString("000"));
				}
				if (number[0] != '1')
				{
					return -1;
				}
				text.Append(number.ToString(1, number.Length - 1));
			}
			return index;
		}
	}
}
