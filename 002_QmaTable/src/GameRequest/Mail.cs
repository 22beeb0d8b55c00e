/*
 * Sends mail requests ("mail.X") through QmaRequest.Instance.PushRequest and parses mail records
 * into MailInfo. GetMailList and Delete both carry a page number, so a delete request also tells
 * which list page is being shown. SetRead marks one mail. MailInfo.Parse reads a
 * Dictionary<string, object> and converts each field that is present from its string form. Fields
 * missing from the dictionary keep their previous values. It then stores the TimeSpan the caller
 * supplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameRequest
{
	/// <summary>
	/// メール
	/// </summary>
	public static class Mail
	{
		/// <summary>
		/// メール一覧取得
		/// </summary>
		public static void GetMailList(int _page, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{

			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param["page"] = _page;
			
			resultData["command_name"] = "mail.GetMailList";
			resultData["params"] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// メール削除
		/// </summary>
		public static void Delete( List<int> _mailId, int _page, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param["mail_id"] = _mailId;
			param["page"] = _page;

			resultData["command_name"] = "mail.Delete";
			resultData["params"] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// メール既読
		/// </summary>
		public static void SetRead(int _mailId, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param["mail_id"] = _mailId;

			resultData["command_name"] = "mail.SetRead";
			resultData["params"] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		public class MailInfo
		{
			public UInt32		mail_id;						// メールID
			public UInt32		user_id;						// ユーザID
			public UInt32		circle_id;						// クレイズID
			public QmaEnums.MailType	type;							// メール種別
			public QmaEnums.MailStatus	status;							// メールステータス
			public UInt32		send_user_id;					// 差出人ユーザID
			public string		title = String.Empty;			// タイトル
			public string		list_body = String.Empty;		// 本文（一覧用）
			public string		body = String.Empty;			// 本文（メール内容）
			public DateTime		send_date;						// メール送信日時
			public DateTime		end_date;						// メール受取期限日時
			/// <summary>
			/// Set from Parse's second argument, never from the dictionary.
			/// </summary>
			public TimeSpan 	timeStamp;						// 期限を取得した日時

			public MailInfo()
			{

			}

			/// <summary>
			/// If obj is not a Dictionary&lt;string, object&gt;, the as cast yields null and the
			/// first ContainsKey call throws NullReferenceException. When Parse is called again on
			/// the same instance, any field missing from the new dictionary keeps its old value.
			/// </summary>
			public void Parse( Object obj,TimeSpan ts )
			{
				Dictionary<string, object> dict = obj as Dictionary<string, object>;
				
				// Each value is concatenated with String.Empty to get a string, so boxed numbers
				// and strings both parse. For example, a boxed long 42 becomes "42" and then 42. A
				// null value becomes "" and UInt32.Parse throws FormatException; a negative number
				// throws OverflowException.
				if( dict.ContainsKey( "mail_id" ) )			{	mail_id					= UInt32.Parse( dict[ "mail_id" ] + String.Empty ); }
				if( dict.ContainsKey( "user_id" ) )			{	user_id					= UInt32.Parse( dict[ "user_id" ] + String.Empty ); }
				if( dict.ContainsKey( "circle_id" ) )		{	circle_id				= UInt32.Parse( dict[ "circle_id" ] + String.Empty ); }
				// type and status are parsed as uint and then cast to their enums, so a number
				// with no matching member is kept without error.
				if( dict.ContainsKey( "type" ) )			{	type 					= ( QmaEnums.MailType )UInt32.Parse( dict[ "type" ] + String.Empty ); }
				if( dict.ContainsKey( "status" ) )			{	status 					= ( QmaEnums.MailStatus )UInt32.Parse( dict[ "status" ] + String.Empty ); }
				if( dict.ContainsKey( "send_user_id" ) )	{	send_user_id			= UInt32.Parse( dict[ "send_user_id" ] + String.Empty ); }
				// Text fields go through the same concatenation, so a null value becomes an empty
				// string instead of null.
				if( dict.ContainsKey( "title" ) )			{	title					= dict[ "title" ] + String.Empty; }
				if( dict.ContainsKey( "list_body" ) )		{	list_body				= dict[ "list_body" ] + String.Empty; }
				if( dict.ContainsKey( "body" ) )			{	body					= dict[ "body" ] + String.Empty; }
				// DateTime.Parse uses the current culture's formats and throws FormatException on
				// a string it cannot read.
				if( dict.ContainsKey( "send_date" ) )		{	send_date 				= DateTime.Parse( dict[ "send_date" ] + String.Empty ); }
				if( dict.ContainsKey( "end_date" ) )		{	end_date 				= DateTime.Parse( dict[ "end_date" ] + String.Empty ); }

				timeStamp = ts;
			}
		}
		
	} // class Mail
}
