/*
 * Sends the device's Google advertising id to the game server, together with Adjust's own adid.
 * This happens once the id has arrived from Adjust.getGoogleAdId and sending has been enabled
 * through SendEnable, and whichever of the two comes last triggers RegistAdId. It also sends a
 * launch event and session callback parameters to Adjust.
 */
using UnityEngine;
using com.adjust.sdk;

public class QmaAdjust : SingletonBehaviour<QmaAdjust>
{
      // Googleから取得したAD_IDを保持
      private string adId = string.Empty;

      // AdIdを送れるかどうか確認
      private bool sendEnable = false;
      public bool SendEnable
      {
            get{ return this.sendEnable; }
            set{ 
                  this.sendEnable = true;
                  this.RegistAdId();
            }
      }

      void Start()
      {
            Adjust.getGoogleAdId(this.getGoogleAdIdCallBack);
      }

      // Googleから値を取得したときに登録する（先に登録が出来るとも限らないから)
      void getGoogleAdIdCallBack( string _adId )
      {
            this.adId = _adId;
            this.RegistAdId();
      }

      // アプリ起動時のイベントを送信する
      public static void AdjustLaunchEvent()
      {
            AdjustEvent _event = new AdjustEvent("YOUR_ADJUST_EVENT_TOKEN");
            // open_user_id is attached only when a player id is known.
            if(SingletonBehaviour<QmaRequest>.Instance.PlayerId.Length>0){
                  _event.addCallbackParameter("open_user_id", SingletonBehaviour<QmaRequest>.Instance.PlayerId);
            }
            Adjust.trackEvent(_event);
      }

      // セッションコールバックパラメーターを追加する
      public static void AddSessionCallbackParameter( string _key, string _value )
      {
            Adjust.addSessionCallbackParameter(_key, _value);
      }

      // adjustのAD_IDと合わせてサーバーに登録する
      public void RegistAdId()
      {
            if (this.adId.Length<=0)
            {
                  return;
            }
            if (!this.sendEnable)
            {
                  return;
            }

            string adjustAdId = Adjust.getAdid();

            GameRequest.Account.RegistAdId(this.adId, "", adjustAdId, null, null, null);
            // Clearing the flag limits the request to one per enable.
            this.sendEnable = false;
      }
}
