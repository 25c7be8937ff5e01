/*
 * Holds a text value and an integer weight, both settable, plus an enabled flag that starts true
 * and has only a getter; the constructor without arguments gives null text and weight 0.
 */
using System.Collections.Generic;

namespace Barcodes
{
	internal class PageSink
	{
		internal PageSink() : this(null, 0)
		{
		}

		internal PageSink(string text, int weight)
		{
			this.text = text;
			this.weight = weight;
			this.enabled = true;
			this.values = new List<int>();
		}

		internal string GetText()
		{
			return this.text;
		}

		internal void SetText(string text)
		{
			this.text = text;
		}

		internal int GetWeight()
		{
			return this.weight;
		}

		internal void SetWeight(int weight)
		{
			this.weight = weight;
		}

		internal bool IsEnabled()
		{
			return this.enabled;
		}

		private string text;

		private int weight;

		private bool enabled;

		private List<int> values;
	}
}
