/*
 * Bundles the buffers, byte and bit positions, limits and counts of one coding pass. Construction
 * allocates only the 4096-byte window, so outBuffer and pending stay null until assigned.
 */
namespace Coding {
	internal class CodingState {
		
		internal byte[]			window ;
		
		internal int			bufferPosition ;
		
		internal long			position ;
		
		internal long			limit ;
		
		internal long			checkpoint ;
		
		internal byte[]			outBuffer ;
		
		internal int			outCount ;
		
		internal byte[]			pending ;
		
		internal int			pendingCount ;
		
		internal int			bitPosition ;
		
		internal long			total ;
		
		internal static int		Mode0 = 0;		
		internal static int		Mode1 = 1 ;
		internal static int		Mode2 = 2 ;
		internal static int		Mode3 = 3 ;
		
		internal CodingState()
		{
			window = new byte [4096] ;
		}
	}
}
