// Stand-in for the JBIG coder (shaped like a JBIG-KIT port) that TiffReader and PlaneEncoder
// call, outside code no served package provides: every call reports the format unsupported
// through the library's CodecErrors.
using Barcodes;
using Coding;

internal class LzwDecoder
{
	internal static void smethod_24(DecoderState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

	internal static void smethod_25(DecoderState state, int maxWidth, int maxHeight) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

	internal static int smethod_28(DecoderState state, byte[] data, int length, int[] used)
	{
		CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);
		return -1;
	}

	internal static byte[] smethod_29(DecoderState state, int plane)
	{
		CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);
		return null;
	}

	internal static void smethod_30(DecoderState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

	internal static void smethod_13(A.WorkState state, int width, int height, int planes, byte[] data, A.ByteStream output) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

	internal static void smethod_21(A.WorkState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

	internal static void smethod_22(A.WorkState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);
}

namespace A
{
	internal class WorkState
	{
	}
}
