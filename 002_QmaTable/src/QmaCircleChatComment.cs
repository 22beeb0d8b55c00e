/*
 * Holds one circle chat comment, built either from explicit values or from a decoded dictionary.
 * In the dictionary form, comment_id and timestamp are optional, while every other key must be
 * present and parse, or the constructor throws.
 */
using System.Collections.Generic;
using System;

// サークルチャットコメント
public struct QmaCircleChatComment
{
	// コメントID
	public int comment_id;

	// サークルID
	public int circle_id;

	// 書き込んだユーザID
	public int user_id;

	// 書き込んだユーザ名
	public string name;

	// コメントタイプ
	public int type;
    
	// リクエストしたユーザID
	public int request_user_id;

	// コメントの本文
	public string body;

	// 削除フラグ
	public int is_delete;

	// 書き込んだ時間
	public DateTime timestamp;


	public QmaCircleChatComment( int _comment_id, int _circle_id, int _user_id, string _name, int _type, int _request_user_id, string _body, int _is_delete, DateTime _timestamp )
	{
		comment_id = _comment_id;
		circle_id = _circle_id;
		user_id = _user_id;
		name = _name;
		type = _type;
		request_user_id = _request_user_id;
		body = _body;
		is_delete = _is_delete;
		timestamp = _timestamp;

	}

	/// <summary>
	/// Expects a Dictionary&lt;string, object&gt;; any other object leaves ht null and the first
	/// lookup throws.
	/// </summary>
	public QmaCircleChatComment( object obj )
	{
		Dictionary<string, object> ht = obj as Dictionary<string, object>;
		
		comment_id = 0;				//ユーザー発言コメント以外コメントID存在しない
		if(ht.ContainsKey("comment_id") && ht["comment_id"] != null){
			comment_id = int.Parse( ht["comment_id"].ToString() );
		}
		
		circle_id = int.Parse( ht["circle_id"].ToString() );
		user_id = int.Parse( ht["user_id"].ToString() );
		name = ht["name"].ToString() ;
		type = int.Parse( ht["type"].ToString() );
        request_user_id = int.Parse( ht["request_user_id"].ToString() );
		body = ht["body"].ToString();
		is_delete = int.Parse( ht["is_delete"].ToString() );
		
		if(ht.ContainsKey("timestamp") && ht["timestamp"] != null){
            timestamp = DateTime.Parse( ht["timestamp"].ToString() );
		}else{
			// Without a timestamp, the default DateTime (its minimum value) is stored, so that
			// value marks a comment whose time was not sent.
			timestamp = new DateTime();
		}

	}

}
