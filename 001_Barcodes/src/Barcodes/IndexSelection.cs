/*
 * Holds an enabled flag, which is set true on construction, and an empty list of indices. Only the
 * flag can be read back, through IsEnabled.
 */
using System.Collections.Generic;

namespace Barcodes
{
    internal class IndexSelection
    {
		// ReSharper disable NotAccessedField.Local
		private bool enabled;
        private List<int> indices;
		// ReSharper restore NotAccessedField.Local
		
		internal IndexSelection()
        {
            enabled = true;
            indices = new List<int>();
        }
        internal bool IsEnabled()
        {
            return enabled;
        }
    }
}
