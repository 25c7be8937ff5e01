/*
 * Groups bar runs found along scan lines into line candidates and pairs them into decoded paths,
 * leaving the scanning and decoding rules of each symbology to subclasses. Each scanned row feeds
 * FindOrAddBlock, which either extends a matching active candidate or starts a new one.
 * RemoveStaleCandidates drops candidates from the active lists once they stop lining up, while the
 * full primary and secondary lists keep them. RemoveDeadBlocks keeps only the candidates that fit,
 * and ConnectBlocks links primary candidates to secondary ones. FindOrAddPath gathers decoded text
 * for each line pair, and ResolvePaths and RemoveRedundantPaths thin those paths by vote count.
 */
using System;
using System.Collections;

namespace Barcodes
{
	internal abstract class BarcodeDecoder
	{
		internal abstract bool UsesChecksum();

		internal abstract int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group);

		internal abstract void DecodeRow(int count, int[] runs, LineCandidate first, LineCandidate second);

		internal abstract string Transform(string text);

		internal abstract int ComputeIndex(int count);

		internal abstract double GetPrimaryGapRatio();

		internal abstract double GetSecondaryGapRatio();

		public BarcodeDecoder()
		{
			// Stays -1 until a subclass sets a symbology; the value is passed to CanMerge and to
			// each new Candidate.
			this.Symbology = -1;
			this.SkipLeadingRun = false;
			this.PrimaryBlocks = new ArrayList();
			this.SecondaryBlocks = new ArrayList();
			this.activePrimaryBlocks = new ArrayList();
			this.activeSecondaryBlocks = new ArrayList();
			this.paths = new ArrayList();
		}

		internal int GetSymbology()
		{
			return this.Symbology;
		}

		internal ArrayList GetPrimaryBlocks()
		{
			return this.PrimaryBlocks;
		}

		internal ArrayList GetSecondaryBlocks()
		{
			return this.SecondaryBlocks;
		}

		internal ArrayList GetPaths()
		{
			return this.paths;
		}

		internal void ClearPaths()
		{
			this.paths.Clear();
		}

		/// <summary>
		/// Builds the rectangle covered by runs[start..start+count) and merges it into a matching
		/// active candidate; otherwise a new candidate goes into both the full list and the active
		/// list. Returns the candidate that now holds the segment.
		/// </summary>
		protected LineCandidate FindOrAddBlock(int x, int y, int[] runs, int start, int count, int angle, int index, bool primary, int group)
		{
			int length = 0;
			int i;
			for (i = 0; i < count; i++)
			{
				length += runs[start + i];
			}
			// This is the distance from the row start to the first used run; it stays zero when
			// SkipLeadingRun is set.
			int offset = 0;
			if (!this.SkipLeadingRun)
			{
				for (i = 0; i < start; i++)
				{
					offset += runs[i];
				}
			}
			BarElement location = null;
			// The angle sets the direction of the row: 90 grows right, 180 grows down, 270 grows
			// left and any other value grows up. For 270 with x = 10, offset 4 and length 6, the
			// box starts at 10 - 4 - 6 + 1 = 1 and spans x 1..6.
			if (angle == 90)
			{
				location = new BarElement(x + offset, y, length, 1);
			}
			else if (angle == 180)
			{
				location = new BarElement(x, y + offset, 1, length);
			}
			else if (angle == 270)
			{
				location = new BarElement(x - offset - length + 1, y, length, 1);
			}
			else
			{
				location = new BarElement(x, y - offset - length + 1, 1, length);
			}
			ArrayList blocks = primary ? this.PrimaryBlocks : this.SecondaryBlocks;
			ArrayList activeBlocks = primary ? this.activePrimaryBlocks : this.activeSecondaryBlocks;
			LineCandidate block = null;
			bool merged = false;
			// The newest active candidates are tried first. Size must lie strictly between
			// length*2/3 and length*3/2 in integer math, so length 9 accepts sizes 7 to 12. The
			// CanAccept position test is skipped when SkipLeadingRun is set.
			for (i = activeBlocks.Count - 1; i >= 0; i--)
			{
				block = (LineCandidate)activeBlocks[i];
				if (block.GetAngle() == angle && block.GetIndex() == index && block.GetGroup() == group && block.GetSize() > length * 2 / 3 && block.GetSize() < length * 3 / 2 && (this.SkipLeadingRun || block.CanAccept(location, this is QrFinderScanner)))
				{
					block.AddSegment(location);
					merged = true;
					break;
				}
			}
			if (!merged)
			{
				double gapRatio = primary ? this.GetPrimaryGapRatio() : this.GetSecondaryGapRatio();
				block = new LineCandidate(angle, index, location, primary, gapRatio, count, group);
				blocks.Add(block);
				activeBlocks.Add(block);
			}
			return block;
		}

		/// <summary>
		/// Removes candidates from the active list only, so they stop taking segments but stay in
		/// the full list.
		/// </summary>
		internal void RemoveStaleCandidates(int position, bool primary)
		{
			ArrayList activeBlocks = primary ? this.activePrimaryBlocks : this.activeSecondaryBlocks;
			for (int i = 0; i < activeBlocks.Count; i++)
			{
				LineCandidate block = (LineCandidate)activeBlocks[i];
				if (block != null && !block.IsAligned(position))
				{
					// Decrementing i keeps the loop from skipping the entry that shifts into this
					// slot.
					activeBlocks.RemoveAt(i--);
				}
			}
		}

		/// <summary>
		/// Keeps only candidates whose Fit call returns true. Both lists are replaced, so a list
		/// fetched earlier through GetPrimaryBlocks or GetSecondaryBlocks no longer matches; the
		/// active lists are left as they are.
		/// </summary>
		internal void RemoveDeadBlocks()
		{
			ArrayList kept = new ArrayList();
			for (int i = 0; i < this.PrimaryBlocks.Count; i++)
			{
				LineCandidate block = (LineCandidate)this.PrimaryBlocks[i];
				if (block.Fit())
				{
					kept.Add(block);
				}
			}
			this.PrimaryBlocks = kept;
			kept = new ArrayList();
			for (int i = 0; i < this.SecondaryBlocks.Count; i++)
			{
				LineCandidate block = (LineCandidate)this.SecondaryBlocks[i];
				if (block.Fit())
				{
					kept.Add(block);
				}
			}
			this.SecondaryBlocks = kept;
		}

		internal void ConnectBlocks(int mode)
		{
			// Modes 1 and 2 clear all links first; other modes add to the links already present.
			if (mode == 1 || mode == 2)
			{
				foreach (LineCandidate block in this.PrimaryBlocks)
				{
					block.ClearChildren();
				}
				foreach (LineCandidate block in this.SecondaryBlocks)
				{
					block.ClearChildren();
				}
			}
			for (int i = 0; i < this.PrimaryBlocks.Count; i++)
			{
				LineCandidate primaryBlock = (LineCandidate)this.PrimaryBlocks[i];
				for (int j = 0; j < this.SecondaryBlocks.Count; j++)
				{
					LineCandidate secondaryBlock = (LineCandidate)this.SecondaryBlocks[j];
					// Each link is recorded on both candidates.
					if (primaryBlock.CanMerge(secondaryBlock, mode, this.Symbology))
					{
						primaryBlock.AddChild(secondaryBlock);
						secondaryBlock.AddChild(primaryBlock);
					}
				}
			}
			// For this reader, a primary candidate whose children list is null is linked to
			// itself.
			if (this is Pdf417Reader)
			{
				for (int k = 0; k < this.PrimaryBlocks.Count; k++)
				{
					LineCandidate block = (LineCandidate)this.PrimaryBlocks[k];
					if (block.GetChildren() == null)
					{
						block.AddChild(block);
					}
				}
			}
		}

		internal void FinalizeBlocks()
		{
			foreach (LineCandidate block in this.PrimaryBlocks)
			{
				block.FreezeSize();
			}
			foreach (LineCandidate block in this.SecondaryBlocks)
			{
				block.FreezeSize();
			}
		}

		internal void CloseBlocks()
		{
			foreach (LineCandidate block in this.PrimaryBlocks)
			{
				block.ClearAll();
			}
			foreach (LineCandidate block in this.SecondaryBlocks)
			{
				block.ClearAll();
			}
		}

		/// <summary>
		/// Asks each path to convert its text through this decoder and zeroes the votes of any path
		/// that reports failure. It then keeps one path per line pair and drops every path left
		/// with zero votes.
		/// </summary>
		internal void ResolvePaths()
		{
			foreach (Candidate path in this.paths)
			{
				try
				{
					if (!path.ConvertText(this))
					{
						path.SetVotes(0);
					}
				}
				catch (Exception)
				{
				}
			}
			for (int i = 0; i < this.paths.Count; i++)
			{
				Candidate path = (Candidate)this.paths[i];
				int votes = path.GetVotes();
				// Paths that are already zeroed are skipped and take no further part in the
				// comparison.
				if (votes != 0)
				{
					LineCandidate first = path.GetFirstLine();
					LineCandidate second = path.GetSecondLine();
					for (int k = 0; k < this.paths.Count; k++)
					{
						Candidate other = (Candidate)this.paths[k];
						if (path != other)
						{
							int otherVotes = other.GetVotes();
							if (otherVotes != 0)
							{
								LineCandidate otherFirst = other.GetFirstLine();
								LineCandidate otherSecond = other.GetSecondLine();
								if (otherFirst == first && otherSecond == second)
								{
									// Paths over the same line pair: the lower vote count is zeroed; on a
									// tie the other one is.
									if (votes < otherVotes)
									{
										path.SetVotes(0);
									}
									else
									{
										other.SetVotes(0);
									}
								}
							}
						}
					}
				}
			}
			ArrayList kept = new ArrayList();
			foreach (Candidate path in this.paths)
			{
				if (path.GetVotes() != 0)
				{
					kept.Add(path);
				}
			}
			// Only paths whose vote count is non-zero remain.
			this.paths = kept;
		}

		/// <summary>
		/// Turns the symbol values into a string with Convert.ToChar and merges it into the newest
		/// path over the same line pair that can absorb it. Otherwise a new Candidate tagged with
		/// this decoder's symbology is appended.
		/// </summary>
		internal Candidate FindOrAddPath(ArrayList symbols, LineCandidate first, LineCandidate second)
		{
			string text = "";
			foreach (object obj in symbols)
			{
				text += Convert.ToChar(obj);
			}
			Candidate path = null;
			bool isNew = true;
			for (int i = this.paths.Count - 1; i >= 0; i--)
			{
				path = (Candidate)this.paths[i];
				if (path.GetFirstLine() == first && path.GetSecondLine() == second && path.CanAbsorb(text))
				{
					path.Absorb(text);
					isNew = false;
					break;
				}
			}
			if (isNew)
			{
				path = new Candidate(text, first, second, this.Symbology);
				this.paths.Add(path);
			}
			return path;
		}

		/// <summary>
		/// Entries are set to null instead of removed, so indexes stay valid. The list may hold
		/// nulls afterwards. On equal vote counts the earlier path goes.
		/// </summary>
		internal void RemoveRedundantPaths()
		{
			for (int i = 0; i < this.paths.Count; i++)
			{
				Candidate path = (Candidate)this.paths[i];
				if (path != null)
				{
					for (int k = i + 1; k < this.paths.Count; k++)
					{
						Candidate other = (Candidate)this.paths[k];
						// Two paths count as redundant when their bounds overlap and their text
						// matches.
						if (other != null && path.GetBounds().IntersectsWith(other.GetBounds()) && path.HasSameText(other))
						{
							if (path.GetVotes() > other.GetVotes())
							{
								this.paths[k] = null;
							}
							else
							{
								this.paths[i] = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Every candidate found so far; the active lists hold the subset that is still open to new
		/// segments.
		/// </summary>
		internal ArrayList PrimaryBlocks;

		internal ArrayList SecondaryBlocks;

		private ArrayList activePrimaryBlocks;

		private ArrayList activeSecondaryBlocks;

		private ArrayList paths;

		protected int Symbology;

		/// <summary>
		/// When true, run offsets are ignored and merging skips the CanAccept check.
		/// </summary>
		protected bool SkipLeadingRun;
	}
}
