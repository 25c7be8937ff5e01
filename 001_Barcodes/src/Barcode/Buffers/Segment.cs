/*
 * Declares Segment, an empty internal class with no fields, methods or behaviour.
 */
namespace Barcode.Buffers
{
	internal class Segment
	{
	}
}
