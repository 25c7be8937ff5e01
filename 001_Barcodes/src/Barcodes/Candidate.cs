namespace Barcodes
{
	/// <summary>
	/// One symbol found: its text, the two edge lines (1-D) or the outline (2-D), an optional
	/// add-on and a vote count. 1-D text holds the raw symbol values until ConvertText converts it.
	/// </summary>
	internal class Candidate
	{
		private const char Unread = (char)65535;

		private string text;

		private LineCandidate first;

		private LineCandidate second;

		private int type;

		private PolygonRegion region;

		private BarElement bounds;

		private Candidate supplement;

		private int votes;

		public Candidate(string text, LineCandidate first, LineCandidate second, int type)
		{
			this.text = text;
			this.first = first;
			this.second = second;
			this.type = type;
			this.votes = 1;
		}

		public Candidate(string text, PolygonRegion region, int rotation, int type, int threshold)
		{
			this.text = text;
			this.region = region;
			this.bounds = region.GetBoundingBox();
			this.type = type;
			this.votes = 1;
		}

		internal BarElement GetBounds()
		{
			if (this.bounds == null)
			{
				this.Complete();
			}
			return this.bounds;
		}

		internal PolygonRegion GetRegion()
		{
			if (this.region == null)
			{
				this.Complete();
			}
			return this.region;
		}

		internal Candidate GetSupplement()
		{
			return this.supplement;
		}

		internal bool HasSupplement()
		{
			return this.supplement != null;
		}

		internal LineCandidate GetFirstLine()
		{
			return this.first;
		}

		internal LineCandidate GetSecondLine()
		{
			return this.second;
		}

		internal void SetSupplement(Candidate value)
		{
			this.supplement = value;
		}

		internal string GetText()
		{
			return this.text;
		}

		internal void SetText(string value)
		{
			this.text = value;
		}

		/// <summary>
		/// Fills the values this row could not read from another reading of the same row pair.
		/// </summary>
		internal void Absorb(string other)
		{
			char[] chars = this.text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] == Unread)
				{
					chars[i] = other[i];
				}
			}
			this.text = new string(chars);
			this.votes++;
		}

		/// <summary>
		/// True when the other reading has the same length and differs only where one of them is
		/// unread.
		/// </summary>
		internal bool CanAbsorb(string other)
		{
			if (other.Length != this.text.Length)
			{
				return false;
			}
			for (int i = 0; i < other.Length; i++)
			{
				if (other[i] != this.text[i] && other[i] != Unread && this.text[i] != Unread)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Turns the raw values into the final text with the decoder's Transform; false when a
		/// value stays unread or the decoder rejects them.
		/// </summary>
		internal bool ConvertText(BarcodeDecoder decoder)
		{
			if (this.text.IndexOf(Unread) >= 0)
			{
				return false;
			}
			string converted = decoder.Transform(this.text);
			if (converted == null || converted.Length == 0)
			{
				return false;
			}
			this.text = converted;
			return true;
		}

		internal bool HasSameText(Candidate other)
		{
			return this.text == other.text;
		}

		internal void SetVotes(int value)
		{
			this.votes = value;
		}

		internal int GetVotes()
		{
			return this.votes;
		}

		internal int GetAngle()
		{
			return this.first.GetAngle();
		}

		/// <summary>
		/// Builds the outline from the edge lines: first start, second start, second end, first end.
		/// </summary>
		internal void Complete()
		{
			Point2D p0 = this.first.GetStartPoint();
			Point2D p1 = this.second.GetStartPoint();
			Point2D p2 = this.second.GetEndPoint();
			Point2D p3 = this.first.GetEndPoint();
			this.region = new PolygonRegion(new int[] { (int)p0.X, (int)p1.X, (int)p2.X, (int)p3.X }, new int[] { (int)p0.Y, (int)p1.Y, (int)p2.Y, (int)p3.Y }, 4);
			this.bounds = this.first.GetBounds().Union(this.second.GetBounds());
		}

		/// <summary>
		/// UPC-A, UPC-E, EAN-13 and EAN-8 may carry a 2- or 5-digit add-on.
		/// </summary>
		internal bool CanHaveSupplement()
		{
			return this.type >= 2 && this.type <= 5;
		}
	}
}
