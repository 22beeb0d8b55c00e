/// <summary>ルーム内のチャット用メンバー情報格納クラス</summary>
public class QmaCircleChatMember
{

	//アイドル -> ユーザーID
	public uint user_id;			// ユーザーID
	//アイドル -> プレイヤーID
	public string player_id;
	//アイドル -> 名前
	public string name;
 	//アイドル -> ユーザーデータ
	public string user_data;
	//アイドル -> ユーザーカウンター
	public uint updateCounter;

	/// <summary>コンストラクタ.</summary>
	public QmaCircleChatMember() : base() { }
}
