/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace Gif
{
    internal class GifConstants
    {
        internal GifConstants()
        {
        }
    }
}
