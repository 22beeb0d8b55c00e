/*
 * Signs in to Google Play Games through Unity's Social API and reports the achievement progress
 * that the app server sends. A flag stored in QmaSettingFile under SOCIAL_LOGIN blocks automatic
 * sign-in after a sign-out or a failed attempt, and the next successful sign-in clears it. Parse
 * applies a server response to the cached list in a fixed order: refresh, update, add, then
 * delete. After that, report pushes every entry of the whole list to the platform, looking up each
 * platform id in Master.AchievementAccessor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;

//---------------------------------------------
/// <summary>
/// GPGプラグイン管理クラス
/// https://github.com/playgameservices/play-games-plugin-for-unity/blob/master/current-build/readme-IOS-Android.md#authenticating
/// </summary>
//
public class QMAAchivement: ResponseCacheBase<QMAAchivement>
{
	// 実績データ
	class AchievementInfo
    {
        uint achievementId;
        int nowCount;
        int totalCount;

        public uint AchievementId{ get{ return this.achievementId; } }
        public int NowCount{ get{ return this.nowCount; } }
        public int TotalCount{ get{ return this.totalCount; } }

        public AchievementInfo()
        {
            
        }

        /// <summary>
        /// Fields whose keys are missing keep 0; each present value is turned into a string by
        /// appending string.Empty and then parsed, so a non-numeric value throws.
        /// </summary>
        public void Parse(object _obj)
        {
            Dictionary<string, object> data = _obj as Dictionary<string, object>;

            if (data.ContainsKey("achievement_id"))
            {
                this.achievementId = uint.Parse(data["achievement_id"] + string.Empty);
            }
            if (data.ContainsKey("now_count"))
            {
                this.nowCount = int.Parse(data["now_count"] + string.Empty);
            }
            if (data.ContainsKey("total_count"))
            {
                this.totalCount = int.Parse(data["total_count"] + string.Empty);
            }
        }
    }

    //--------------------------------
    // SharedPrefs設定キー
    private static readonly string LOGIN = "SOCIAL_LOGIN";

    // prefs値取得
    public bool GetBlock()
    {
	    // When the key was never written the answer is false, so automatic sign-in is allowed.
	    bool _block = false;

	    QmaSettingFile shared = QmaSettingFile.GetInstance();
	    var data = shared.GetSaveData(LOGIN);

	    if(data == null){
		    return _block;
	    }

	    _block = bool.Parse(data.ToString());
	    return _block;
    }
    private void saveBlock(bool _block)
    {
	    QmaSettingFile shared = QmaSettingFile.GetInstance();

	    // Only the shared settings object is updated here; this method does not call Save.
	    shared.SetSaveData(LOGIN, _block);
    }

	private List<AchievementInfo> list;

	// 初期化
	protected override void Initialize() {
		base.Initialize ();
		// parseAchievement and report work on this list, so it has to exist before the first
		// Parse.
		this.list = new List<AchievementInfo>();
	}

    // 自動サインイン（起動直後に行なうのであまりConsoleに出さない）
	public void AutoAuthenticate()
	{
		bool _block = GetBlock();
		// A stored block skips sign-in entirely; the explicit Authenticate overloads do not check
		// it.
		if (_block)
		{
			return;
		}
        this.auth((_success) =>{
			this.authenticateCallback(_success);
		});
	}
	
    // サインイン
	public void Authenticate()
	{
        this.auth((_success) =>{
			this.authenticateCallback(_success);			
		});
	}
	public void Authenticate( Action<bool> _callback )
	{
		this.auth((_success) =>{
			this.authenticateCallback(_success, _callback);			
		});
	}

	// サインアウト
	public void SignOut()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.SignOut ();
		// Recording the block stops AutoAuthenticate from signing back in after a sign-out.
		this.saveBlock(true);
	}

    // 認証
	private void auth(Action<bool> _callback)
	{
		// Activate makes PlayGamesPlatform the active Social platform, which the Social.localUser
		// call then uses; it runs before every sign-in attempt.
		GooglePlayGames.PlayGamesPlatform.Activate();
		Social.localUser.Authenticate(_callback);
	}
	private void authenticateCallback(bool _success, Action<bool> _callback = null)
	{
		// A failed sign-in blocks later automatic attempts, and a successful one clears the block.
		this.saveBlock( !_success );
		// The callback is skipped when it has no target or when its target compares equal to null,
		// as a destroyed Unity object does, so a handler on a destroyed object is not called.
		if(_callback != null && _callback.Target != null && !_callback.Target.Equals(null)) {
			_callback(_success);
		}
	}

	// 実績一覧を開く
	public void OpenWindow()
	{
		if (!Social.localUser.authenticated) {
			// Here the achievements UI is opened from the sign-in callback, after the attempt
			// finishes.
			this.auth (this.openWindowAuthenticateCallback);
		} else {
			Social.ShowAchievementsUI ();
		}
	}
	private void openWindowAuthenticateCallback( bool _success )
	{
		this.saveBlock( !_success );
		// The UI is shown whether or not the sign-in succeeded.
		Social.ShowAchievementsUI ();
	}

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="_obj"></param>
    public override void Parse(object _obj)
    {
        this.parseAchievement(_obj);
    }

    // ユーザの実績取得
    private void parseAchievement(object _obj)
    {
        Dictionary<string, object> data = _obj as Dictionary<string, object>;
        if (data == null)
        {
            return;
        }

		if( data.ContainsKey("refresh") )
		{
			// refresh rebuilds the whole list before the update, add and delete sections run on
			// it.
			this.list.Clear();
			var refresh_list = data["refresh"] as IList;
			for( int i = 0; i < refresh_list.Count; i++ )
			{
				AchievementInfo info = new AchievementInfo();
				info.Parse(refresh_list[i]);
				this.list.Add( info );
			}
		}
        if (data.ContainsKey("update"))
        {
            var update_list = data["update"] as IList;
            for (int i = 0; i < update_list.Count; i++)
            {
                AchievementInfo info = new AchievementInfo();
                info.Parse(update_list[i]);
                // The search runs from the end, so with duplicate ids only the last matching entry
                // is replaced; an id that is not in the list is ignored.
                for (int j = this.list.Count - 1; j >= 0; j--)
                {
                    if (info.AchievementId == this.list[j].AchievementId)
                    {
                        this.list[j] = info;
                        break;
                    }
                }
            }
		}
        if (data.ContainsKey("add"))
        {
            var add_list = data["add"] as IList;
            for (int i = 0; i < add_list.Count; i++)
            {
                AchievementInfo info = new AchievementInfo();
                info.Parse(add_list[i]);
                // Entries are appended without checking for an existing id.
                this.list.Add(info);
            }
		}
        if (data.ContainsKey("delete"))
        {
            var delete_list = data["delete"] as IList;
            for (int i = 0; i < delete_list.Count; i++)
            {
                AchievementInfo info = new AchievementInfo();
                info.Parse(delete_list[i]);
                // As with update, each delete item removes only the last entry with a matching id.
                for (int j = this.list.Count - 1; j >= 0; j--)
                {
                    if (info.AchievementId == this.list[j].AchievementId)
                    {
                        this.list.RemoveAt(j);
                        break;
                    }
                }
            }
        }

        // Every entry of the list is reported after each response, not just the ones that changed.
        this.report( this.list );
	}
    
    // 条件達成のレポートを送る
    private void report( List<AchievementInfo> _appServerList )
    {
        for( int i = 0; i < _appServerList.Count; i++ )
        {
            AchievementInfo info = _appServerList[i];
            if (info == null)
            {
                continue;
			}
            if( info.NowCount <= 0 )
            {
                continue;
            }

            // マスター情報を照合
            QmaTableTypes.AchievementDetail data = Master.AchievementAccessor.Find(info.AchievementId);
            // An id the master data does not know, or an empty android_id, skips the entry.
            if (data.achievement_id <= 0)
            {
                continue;
			}

			string platform_id = string.Empty;
			platform_id = data.android_id;
			if( platform_id.Length <= 0 ) {
				continue;
            }

			Double nowSuccess = (double)0;

            // Because NowCount is positive here, a TotalCount of 0 or less takes the completion
            // branch, so the division below never divides by zero.
            if (info.NowCount >= info.TotalCount)
            {
			    // Completion reports 100, and the partial branch reports a percentage such
			    // as 30 for 3 of 10.
			    Social.ReportProgress (platform_id, 100, (_success) => {});
            }
            else
            {
                double newSuccess = (double)info.NowCount / (double)info.TotalCount;
                double newPercent = newSuccess * 100;
                if (newPercent <= nowSuccess)
                {
                    continue;
                }
                // Add-type achievements are reported as steps; all other types are reported as a
                // percentage.
                if (data.platform_check_type == QmaEnums.PlatformAchievementType.Add)
                {
                    // For incremental achievements the steps are raised to at least NowCount,
                    // e.g. 3 of 10 sets 3 steps however often it is reported.
                    int addNum = UtilsMath.RoundParam((float)(info.TotalCount * (nowSuccess / 100)));
                    int add = info.NowCount - addNum;
                    if (add > 0)
                    {
                        GooglePlayGames.PlayGamesPlatform.Instance.SetStepsAtLeast(platform_id, info.NowCount, (_success) => { });
                    }
				}else{
					Social.ReportProgress (platform_id, newPercent, (_success) => {});
                }
            }
		}
    }
}
