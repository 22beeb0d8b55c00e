/*
 * Delimiter sets the script parser stops at: closing paren, comma, line end, block boundaries and
 * comparison characters.
 */
namespace QScript
{
	public static class Constants
	{
		public static readonly char[] END_ARG_ARRAY = { ')' };
		public static readonly char[] NEXT_ARG_ARRAY = { ',' };
		public static readonly char[] END_LINE_ARRAY = { ';', '\n' };
		public static readonly char[] END_PARSE_ARRAY = { ';', '{', '}' };
		public static readonly char[] COMPARE_ARRAY = { '=', '<', '>', ')' };
	}
}
