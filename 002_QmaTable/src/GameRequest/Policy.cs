/*
 * Asks whether the policy revisions the user has accepted are current. CheckUsePolicy reads the
 * locally saved revision for each PolicyKind from QmaSettingFile. It then sends matching arrays of
 * kinds and revisions, plus the platform id, as policy.CheckUsePolicy.
 */
using System.Collections;

namespace GameRequest
{
	/// <summary>
	/// 規約系リクエスト.
	/// </summary>
	public static class Policy
	{
		/// <summary>
		/// The numeric values are what is sent in check_kind, so renumbering a member changes the
		/// request.
		/// </summary>
		public enum PolicyKind
		{
			Contents = 1,
			Stone = 2,
			Privacy = 3,
		}

		/// <summary>
		/// Matches the three PolicyKind members, but CheckUsePolicy sizes its arrays from its own
		/// kind list, not from this field.
		/// </summary>
		public static int NumPolicys = 3;

		/// <summary>
		/// 1.規約同意かどうか
		/// 2.最新リビジョンのチェック
		/// </summary>
		public static void CheckUsePolicy( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			QmaSettingFile settingFile = QmaSettingFile.GetInstance();

			PolicyKind[] kind = new PolicyKind[]
			{
				PolicyKind.Contents,
				PolicyKind.Stone,
				PolicyKind.Privacy, 
			};

			// The two arrays line up by index: for example, index 1 holds kind 2 (Stone) and the
			// revision saved for Stone.
			int[] checkKind = new int[kind.Length];
			int[] checkRev = new int[kind.Length];

			for( int i = 0; i < kind.Length; ++ i )
			{
				checkKind[ i ] = (int)kind[ i ];
				checkRev[ i ] = settingFile.GetPolicyRev( kind[ i ] );
			}

			param["check_kind"] = checkKind;
			param["check_rev"] = checkRev;
			// The platform id comes from Utils at call time and is sent with the revisions.
			param["check_platform"] = Utils.GetPlatformId();

			resultData["command_name"] = "policy.CheckUsePolicy";
			resultData["params"] = param;

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}
	}
}
