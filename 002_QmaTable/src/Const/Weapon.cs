/*
 * Holds weapon constants and an extension method that turns a weapon type into its Japanese
 * display name. It does this by indexing a fixed name array with the enum's integer value.
 */
namespace Const
{
	/// <summary>
	/// 武器定数
	/// </summary>
	public static class Weapon
	{
		/// <summary>
		/// 武器レベルの上限
		/// </summary>
		public static readonly uint MaxLevel = 99u;
		/// <summary>
		/// 武器タイプ最大数
		/// </summary>
		public static uint MaxWeaponType = 14u;


		/// <summary>
		/// 武器タイプの日本語名称
		/// </summary>
		private static readonly string[] WEAPON_TYPE_NAMES_JP = new string[] { "拳",
																			   "短剣",
																			   "長剣",
																			   "代剣",
																			   "短斧",
																			   "長斧",
																			   "短槍",
																			   "長槍",
																			   "短棍",
																			   "長棍",
																			   "弓",
																			   "短杖",
																			   "長杖",
																			   "爪",
																			   "盾" };

		/// <summary>
		/// 武器タイプの日本語名称を取得
		/// </summary>
		/// <param name="weaponType"></param>
		/// <returns></returns>
		public static string GetNameJp( this QmaEnums.WeaponType weaponType )
		{
			// Values not declared in the enum, such as an arbitrary int cast to it, get the
			// fallback label instead of an array index.
			bool isExist = System.Enum.IsDefined( typeof( QmaEnums.WeaponType ), weaponType );

			// Declared values index the array by their numeric value, so the array order must
			// follow the enum's numbering.
			return isExist ? WEAPON_TYPE_NAMES_JP[( int )weaponType] : "未定義";
		}
	}
}
