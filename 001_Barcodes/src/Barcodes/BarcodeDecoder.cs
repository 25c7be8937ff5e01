using System;
using System.Collections;

namespace Barcodes
{
	/// <summary>
	/// Base for decoders that gather scanned bar runs into line candidates, pair primary with
	/// secondary lines and keep the strongest decoded paths.
	/// </summary>
	internal abstract class BarcodeDecoder
	{
		internal abstract bool CanAdvance();

		internal abstract int ScanRow(int x, int y, int angle, int[] runs, int start, int count);

		internal abstract void DecodeRow(int index, int[] runs, LineCandidate first, LineCandidate second);

		internal abstract string Transform(string text);

		internal abstract int ComputeIndex(int index);

		internal abstract double GetPrimaryScore();

		internal abstract double GetSecondaryScore();

		public BarcodeDecoder()
		{
			// -1 until a subclass sets an index; new paths record whatever value this holds.
			this.CurrentIndex = -1;
			this.SkipLeadingRun = false;
			this.PrimaryBlocks = new ArrayList();
			this.SecondaryBlocks = new ArrayList();
			this.activePrimaryBlocks = new ArrayList();
			this.activeSecondaryBlocks = new ArrayList();
			this.paths = new ArrayList();
		}

		internal int GetCurrentIndex()
		{
			return this.CurrentIndex;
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
		/// Returns an active candidate the segment was merged into, or a new one added to both the
		/// full and active lists.
		/// </summary>
		protected LineCandidate FindOrAddBlock(int x, int y, int[] runs, int start, int count, int angle, int index, bool primary, int group)
		{
			int num = 0;
			int i;
			for (i = 0; i < count; i++)
			{
				num += runs[start + i];
			}
			int num2 = 0;
			// When set, the segment starts at the scan origin instead of after the preceding runs,
			// and the CanAccept check is skipped.
			if (!this.SkipLeadingRun)
			{
				for (i = 0; i < start; i++)
				{
					num2 += runs[i];
				}
			}
			// The segment runs from the scan origin in the scan direction. For angle 270 with
			// x=100, offset 10 and length 20, it spans x 71 to 90. Any angle other than 90, 180 or
			// 270 scans upward.
			BarElement location = null;
			if (angle == 90)
			{
				location = new BarElement(x + num2, y, num, 1);
			}
			else if (angle == 180)
			{
				location = new BarElement(x, y + num2, 1, num);
			}
			else if (angle == 270)
			{
				location = new BarElement(x - num2 - num + 1, y, num, 1);
			}
			else
			{
				location = new BarElement(x, y - num2 - num + 1, 1, num);
			}
			ArrayList arrayList = primary ? this.PrimaryBlocks : this.SecondaryBlocks;
			ArrayList arrayList2 = primary ? this.activePrimaryBlocks : this.activeSecondaryBlocks;
			LineCandidate v = null;
			bool flag = false;
			// Newest first, so the most recently started matching line wins.
			for (i = arrayList2.Count - 1; i >= 0; i--)
			{
				v = (LineCandidate)arrayList2[i];
				// Size must lie strictly between two thirds and three halves of the length, with
				// integer division. For length 30 that is 21 to 44.
				if (v.GetAngle() == angle && v.GetIndex() == index && v.GetGroup() == group && v.GetSize() > num * 2 / 3 && v.GetSize() < num * 3 / 2 && (this.SkipLeadingRun || v.CanAccept(location, this is QrFinderScanner)))
				{
					v.AddSegment(location);
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				double num3 = primary ? this.GetPrimaryScore() : this.GetSecondaryScore();
				v = new LineCandidate(angle, index, location, primary, num3, count, group);
				arrayList.Add(v);
				arrayList2.Add(v);
			}
			return v;
		}

		/// <summary>
		/// Only the active list shrinks; dropped candidates stay in the full lists.
		/// </summary>
		internal void RemoveStaleCandidates(int position, bool primary)
		{
			ArrayList arrayList = primary ? this.activePrimaryBlocks : this.activeSecondaryBlocks;
			for (int i = 0; i < arrayList.Count; i++)
			{
				LineCandidate v = (LineCandidate)arrayList[i];
				if (v != null && !v.IsAligned(position))
				{
					// Step back so the element shifted into this slot is not skipped.
					arrayList.RemoveAt(i--);
				}
			}
		}

		/// <summary>
		/// Builds new lists rather than editing in place, so lists returned earlier by
		/// GetPrimaryBlocks or GetSecondaryBlocks keep the dropped entries.
		/// </summary>
		internal void RemoveDeadBlocks()
		{
			ArrayList arrayList = new ArrayList();
			for (int i = 0; i < this.PrimaryBlocks.Count; i++)
			{
				LineCandidate v = (LineCandidate)this.PrimaryBlocks[i];
				if (v.Fit())
				{
					arrayList.Add(v);
				}
			}
			this.PrimaryBlocks = arrayList;
			arrayList = new ArrayList();
			for (int i = 0; i < this.SecondaryBlocks.Count; i++)
			{
				LineCandidate v2 = (LineCandidate)this.SecondaryBlocks[i];
				if (v2.Fit())
				{
					arrayList.Add(v2);
				}
			}
			this.SecondaryBlocks = arrayList;
		}

		internal void ConnectBlocks(int mode)
		{
			// Only modes 1 and 2 start from empty links; other modes add to existing ones.
			if (mode == 1 || mode == 2)
			{
				foreach (object obj in this.PrimaryBlocks)
				{
					LineCandidate v = (LineCandidate)obj;
					v.ClearChildren();
				}
				foreach (object obj2 in this.SecondaryBlocks)
				{
					LineCandidate v2 = (LineCandidate)obj2;
					v2.ClearChildren();
				}
			}
			for (int i = 0; i < this.PrimaryBlocks.Count; i++)
			{
				LineCandidate v3 = (LineCandidate)this.PrimaryBlocks[i];
				for (int j = 0; j < this.SecondaryBlocks.Count; j++)
				{
					LineCandidate v4 = (LineCandidate)this.SecondaryBlocks[j];
					if (v3.CanMerge(v4, mode, this.CurrentIndex))
					{
						// Links are kept in both directions.
						v3.AddChild(v4);
						v4.AddChild(v3);
					}
				}
			}
			if (this is Stitcher)
			{
				// Gives every unlinked primary line itself as a child, so none is left without
				// one.
				for (int k = 0; k < this.PrimaryBlocks.Count; k++)
				{
					LineCandidate v5 = (LineCandidate)this.PrimaryBlocks[k];
					if (v5.GetChildren() == null)
					{
						v5.AddChild(v5);
					}
				}
			}
		}

		internal void FinalizeBlocks()
		{
			foreach (object obj in this.PrimaryBlocks)
			{
				LineCandidate v = (LineCandidate)obj;
				v.FreezeSize();
			}
			foreach (object obj2 in this.SecondaryBlocks)
			{
				LineCandidate v2 = (LineCandidate)obj2;
				v2.FreezeSize();
			}
		}

		internal void CloseBlocks()
		{
			foreach (object obj in this.PrimaryBlocks)
			{
				LineCandidate v = (LineCandidate)obj;
				v.ClearAll();
			}
			foreach (object obj2 in this.SecondaryBlocks)
			{
				LineCandidate v2 = (LineCandidate)obj2;
				v2.ClearAll();
			}
		}

		internal void ResolvePaths()
		{
			foreach (object obj in this.paths)
			{
				Candidate candidate = (Candidate)obj;
				try
				{
					// An exception leaves that path's value unchanged and does not stop the loop.
					if (!candidate.method_10(this))
					{
						candidate.A(0);
					}
				}
				catch (Exception)
				{
				}
			}
			for (int i = 0; i < this.paths.Count; i++)
			{
				Candidate candidate2 = (Candidate)this.paths[i];
				int num = candidate2.D();
				if (num != 0)
				{
					LineCandidate v = candidate2.method_3();
					LineCandidate v2 = candidate2.method_4();
					for (int k = 0; k < this.paths.Count; k++)
					{
						Candidate candidate3 = (Candidate)this.paths[k];
						if (candidate2 != candidate3)
						{
							int num2 = candidate3.D();
							if (num2 != 0)
							{
								LineCandidate v3 = candidate3.method_3();
								LineCandidate v4 = candidate3.method_4();
								if (v3 == v && v4 == v2)
								{
									// Paths over the same line pair: the lower D() is zeroed; on a
									// tie the other one is.
									if (num < num2)
									{
										candidate2.A(0);
									}
									else
									{
										candidate3.A(0);
									}
								}
							}
						}
					}
				}
			}
			ArrayList arrayList = new ArrayList();
			foreach (object obj2 in this.paths)
			{
				Candidate candidate4 = (Candidate)obj2;
				if (candidate4.D() != 0)
				{
					arrayList.Add(candidate4);
				}
			}
			// Only paths whose D() is non-zero remain.
			this.paths = arrayList;
		}

		internal Candidate FindOrAddPath(ArrayList symbols, LineCandidate first, LineCandidate second)
		{
			// One character per symbol; an empty list gives an empty text.
			string text = "";
			foreach (object obj in symbols)
			{
				text += Convert.ToChar(obj);
			}
			Candidate candidate = null;
			bool flag = true;
			// Newest first; the first path on the same pair that accepts the text absorbs it.
			for (int i = this.paths.Count - 1; i >= 0; i--)
			{
				candidate = (Candidate)this.paths[i];
				if (candidate.method_3() == first && candidate.method_4() == second && candidate.method_9(text))
				{
					candidate.method_8(text);
					flag = false;
					break;
				}
			}
			if (flag)
			{
				candidate = new Candidate(text, first, second, this.CurrentIndex);
				this.paths.Add(candidate);
			}
			return candidate;
		}

		/// <summary>
		/// Entries are set to null instead of removed, so indexes stay valid. The list may hold
		/// nulls afterwards. On equal D() the earlier path goes.
		/// </summary>
		internal void RemoveRedundantPaths()
		{
			for (int i = 0; i < this.paths.Count; i++)
			{
				Candidate candidate = (Candidate)this.paths[i];
				if (candidate != null)
				{
					for (int k = i + 1; k < this.paths.Count; k++)
					{
						Candidate candidate2 = (Candidate)this.paths[k];
						if (candidate2 != null && candidate.method_0().IntersectsWith(candidate2.method_0()) && candidate.method_11(candidate2))
						{
							if (candidate.D() > candidate2.D())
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

		internal ArrayList PrimaryBlocks;

		internal ArrayList SecondaryBlocks;

		private ArrayList activePrimaryBlocks;

		private ArrayList activeSecondaryBlocks;

		private ArrayList paths;

		protected int CurrentIndex;

		protected bool SkipLeadingRun;

		protected int int_0 { get => CurrentIndex; set => CurrentIndex = value; }

		protected int minBarCount { get => CurrentIndex; set => CurrentIndex = value; }

		protected bool bool_1 { get => SkipLeadingRun; set => SkipLeadingRun = value; }

		internal ArrayList arrayList_0 { get => PrimaryBlocks; set => PrimaryBlocks = value; }

		internal ArrayList lines { get => PrimaryBlocks; set => PrimaryBlocks = value; }

		internal ArrayList arrayList_1 { get => SecondaryBlocks; set => SecondaryBlocks = value; }

		internal ArrayList crossLines { get => SecondaryBlocks; set => SecondaryBlocks = value; }

		internal int method_0() => GetCurrentIndex();

		internal int getBarcodeType() => GetCurrentIndex();

		internal ArrayList method_1() => GetPrimaryBlocks();

		internal ArrayList GetLines() => GetPrimaryBlocks();

		internal ArrayList method_2() => GetSecondaryBlocks();

		internal ArrayList GetCrossLines() => GetSecondaryBlocks();

		internal ArrayList method_3() => GetPaths();

		internal ArrayList getResults() => GetPaths();

		internal ArrayList GetCandidates() => GetPaths();

		internal void Clear() => ClearPaths();

		protected LineCandidate method_5(int x, int y, int[] runs, int start, int count, int angle, int index, bool primary, int group) => FindOrAddBlock(x, y, runs, start, count, angle, index, primary, group);

		protected LineCandidate addResultPoint(int x, int y, int[] runs, int start, int count, int angle, int index, bool primary, int group) => FindOrAddBlock(x, y, runs, start, count, angle, index, primary, group);

		internal void method_6(int position, bool primary) => RemoveStaleCandidates(position, primary);

		internal void EndRow(int position, bool primary) => RemoveStaleCandidates(position, primary);

		internal void method_7() => RemoveDeadBlocks();

		internal void BeginLines() => RemoveDeadBlocks();

		internal void GroupLines(int mode) => ConnectBlocks(mode);

		internal void EndLines() => FinalizeBlocks();

		internal void Release() => CloseBlocks();

		internal void BuildCandidates() => ResolvePaths();

		internal Candidate method_12(ArrayList symbols, LineCandidate first, LineCandidate second) => FindOrAddPath(symbols, first, second);

		internal Candidate decodeSymbols(ArrayList symbols, LineCandidate first, LineCandidate second) => FindOrAddPath(symbols, first, second);

		internal void FilterCandidates() => RemoveRedundantPaths();
	}
}
