/*
 * Builds the list of circle members from a decoded list. Each element is a dictionary whose top
 * level gives identity and post, and whose nested leader dictionary gives character, stats and
 * equipment. Each Parse replaces the list with a new one, so references taken earlier from
 * member_info keep the old contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
// サークルメンバリスト
public class QmaCircleMemberList
{
	// メンバリスト
	private List< MemberInfo > m_MemberInfo = new List< MemberInfo >();
	
	public List< MemberInfo > member_info{get{return m_MemberInfo;}}

	/// <summary>コンストラクタ.</summary>
	public QmaCircleMemberList() : base() { }

	public void Parse( object obj )
	{
		var ht = obj as IList;
		
		m_MemberInfo = new List< MemberInfo >();
		for( int i=0; i<ht.Count; ++i )
		{
			var mi = new MemberInfo( ht[i] );
			m_MemberInfo.Add(mi);
		}
	}
	
	// メンバインフォ
	public class MemberInfo
	{
		// ユーザID
		public uint user_id = 0;
		
		// 名前
		public string name = string.Empty;
		
		// サークルのポジション
		public QmaEnums.CirclePost post = QmaEnums.CirclePost.Invalid;
		
		// キャラID
		public QmaEnums.CharaId chara_id = QmaEnums.CharaId.Invalid;

		// HP
		public uint hp = 0;

		// 攻撃力
		public uint atk = 0;

		// 防御力
		public uint def = 0;

		// 技力
		public uint tec = 0;

		// level
		public uint level = 0;

		// 装備
		public EquipSet equip = null;
	
		/// <summary>
		/// Every key shown is required; numeric stats go through uint.Parse, so negative or
		/// non-numeric text throws.
		/// </summary>
		public MemberInfo( object obj )
		{
			var leaderHash = obj as Dictionary<string,object>;
			user_id = uint.Parse( leaderHash["user_id"].ToString() );
			name = leaderHash["name"].ToString();
			post = (QmaEnums.CirclePost)Enum.Parse(typeof(QmaEnums.CirclePost), leaderHash["post"].ToString());
			
			var member = leaderHash["leader"] as Dictionary<string,object>;
			chara_id = (QmaEnums.CharaId)Enum.Parse(typeof(QmaEnums.CharaId), member["chara_id"].ToString());
			hp = uint.Parse( member["hp"].ToString() );
			atk = uint.Parse( member["atk"].ToString() );
			def = uint.Parse( member["def"].ToString() );
			tec = uint.Parse( member["tec"].ToString() );
			level = uint.Parse( member["level"].ToString() );
			
			// サークル一覧指定で同じコールが存在するのでユニーク関数化
			equip = new EquipSet();
			// Avatar and weapon data are handed to EquipSet as a list and a dictionary
			// respectively; a value of another type arrives there as null.
			equip.ParseAvatar( member["avatar"] as IList);
			equip.ParseWeapon( member["weapon"] as Dictionary<string,object> );
		}
	}
}
