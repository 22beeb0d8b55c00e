using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Const
{
	public static class Chara
	{
		public const int MaxChara = 21;
		
		/// ゲーム内最大レベル定義
		public const uint MaxLevel = 99;
	}

	public static class Party
	{
		/// <summary>
		/// 毎回使ってしまうので
		/// </summary>
		public const int MemberMax = 4;
	}

	/// <summary>
	/// CardLimit and Party.MemberMax are both 4 but are separate constants, so change each on its
	/// own.
	/// </summary>
	public static class Player
	{
		/// <summary>
		/// 装備可能カード上限
		/// </summary>
		public const int CardLimit = 4;

		/// <summary>
		/// Equal to uint.MaxValue, so adding to a balance already at the cap wraps to zero in
		/// unchecked arithmetic; compare before adding.
		/// </summary>
		public const uint MagicaMax = uint.MaxValue;
	}

	/// スキル
	public static class Skill
	{
		/// 魔導院スキルレベル
		public const int MadouinSkillLevel = 0;
	}


	/// ステージ
	public static class Stage
	{
		public const int BringSkillMax = 5;
	}

	/// アイテム
	public static class Item
	{
		/// <summary>
		/// 魔宝石
		/// </summary>
		public const uint ITEMID_MAGIC_STONE = 1;

		/// <summary>
		/// クイズ回復
		/// </summary>
		public const uint ITEMID_QUIZ_RECOVERY = 4444;

		/// <summary>
		/// クイズアイテム(問答無用で正解する)
		/// </summary>
		public const uint ITEMID_QUIZ_UNCONDITION_CORRECT = 1111;

		/// <summary>
		/// クイズアイテム
		/// </summary>
		public const uint ITEMID_QUIZ_TIME_RESRT = 3333;
		public const uint ITEMID_QUIZ_CHOICE_CUT = 2222;
	}
}
