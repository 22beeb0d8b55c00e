/*
 * Builds, when the class is initialized, an array of every character in eight inclusive Unicode
 * ranges; for example, 0x0020 to 0x007E gives 95.
 */
using System.Collections.Generic;

public static class UIFont
{
	public static readonly char[] uiFontHeiSeiGothic = Build();

	private static char[] Build()
	{
		int[,] ranges = {
			{ 0x0020, 0x007E }, { 0x00A1, 0x00FF }, { 0x2010, 0x2312 }, { 0x2460, 0x266F },
			{ 0x3000, 0x30FF }, { 0x3220, 0x33FF }, { 0x4E00, 0x9FFF }, { 0xFF01, 0xFF9F },
		};
		var chars = new List<char>();
		for ( int i = 0 ; i < ranges.GetLength( 0 ) ; ++i ) {
			for ( int c = ranges[ i, 0 ] ; c <= ranges[ i, 1 ] ; ++c ) {
				chars.Add( (char)c );
			}
		}
		return chars.ToArray();
	}
}
