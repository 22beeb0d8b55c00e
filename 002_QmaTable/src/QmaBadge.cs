/*
 * Shows badges on a UI element one at a time, rotating between them. ShowRequest starts an
 * asynchronous prefab load for the chosen type and parks the request in pendingList. When the load
 * finishes, loadCallBack instantiates the prefab, places it and fills in the number if needed. It
 * then moves the request to badgeList and shows the next badge at once. After that, Update counts
 * down switchTime; each time it runs out, every badge is hidden and the next one in the list is
 * shown, wrapping around at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using GameObjectExtensions;
using static Master;

//------------------------------------------------------
/// <summary>
/// ------------------------------------------------------
/// 		バッジ
/// ------------------------------------------------------
/// </summary>
//------------------------------------------------------
public class QmaBadge : MonoBehaviour
{
      //-----------------------------------
      /// <summary>
      /// データ
      /// </summary>
      //-----------------------------------
      private class Request
      {
            public QmaBadge.Type Type = QmaBadge.Type.Reward;
            public int Value = 0;
            /// <summary>
            /// Stays null until the load completes in loadCallBack.
            /// </summary>
            public GameObject GameObject = null;
      }

      //-----------------------------------
      /// <summary>
      /// 種類
      /// </summary>
      //-----------------------------------
      public enum Type
      {
            Reward = 1,
            Number = 2,
            New = 3,
      }

      // 経過時間
      private float nowTime;

      // ワールド座標から引く値X
      private float worldOffsetX = 2f;

      // ワールド座標から引く値Y
      private float worldOffsetY = 2f;

      // バッジリスト
      private List<Request> badgeList = new List<Request>();

      // ロード中リスト
      private List<Request> pendingList = new List<Request>();

      // 切り替え時間
      private float switchTime = 2f;

      //-----------------------------------
      /// <summary>
      /// バッジ表示リクエスト
      /// </summary>
      //-----------------------------------
      public void ShowRequest(Type _type, int _value = 0)
      {
            Request request = new Request();
            request.Type = _type;
            request.Value = _value;
            request.GameObject = null;

            // バッジ生成
            this.makeBadge(request);
      }

      // クリア
      public void Clear()
      {
            for (int i = 0; i < this.badgeList.Count; i++)
            {
                  // Destroys the instances; badges still loading are dropped when their load completes.
                  UnityEngine.Object.DestroyObject(this.badgeList[i].GameObject);
                  this.badgeList[i].GameObject = null;
            }
            this.badgeList.Clear();
            this.pendingList.Clear();
      }

      // バッジ生成
      private void makeBadge(Request _request)
      {
            // バッジシーンの作成
            AbAsyncLoadRequest createAsync = null;
            switch (_request.Type)
            {
                  case Type.Reward:
                        {
                              createAsync = AbUtil.CreateResourceDefaultAsync<GameObject>( "SceneData/Common/BadgeReward.prefab");
                        }
                        break;
                  case Type.Number:
                        {
                              createAsync = AbUtil.CreateResourceDefaultAsync<GameObject>("SceneData/Common/BadgeText.prefab");
                        }
                        break;
                  case Type.New:
                        {
                              createAsync = AbUtil.CreateResourceDefaultAsync<GameObject>("SceneData/Common/BadgeNew.prefab");
                        }
                        break;
            }
            // ロード呼び出し
            this.pendingList.Add(_request);
            // The request is passed as user data, so the callback can find it again in
            // pendingList.
            SingletonBehaviour<LoadAsyncCallback>.Instance.Request(createAsync, _request, this.loadCallBack);
      }

      // ロード完了時にバッジを配置する
      private void loadCallBack(LoadAsyncCallback.RequestInfo _info)
      {
            // ロード依頼データ
            Request request = _info.UserData as Request;
            // A request that is no longer pending, for example one dropped by Clear, is discarded
            // without instantiating anything.
            if (!this.pendingList.Remove(request))
            {
                  return;
            }

            // 親オブジェクト取得（親に置く）
            GameObject badgePos = this.gameObject.FindChild("Badge_pos");

            // 目的のプレハブをインスタンス化
            GameObject obj = GameObject.Instantiate(_info.Request.GetAsset<GameObject>()) as GameObject;

            // Without a Badge_pos child, the badge goes under this object near the top-right
            // corner of its RectTransform.
            if (badgePos != null)
            {
                  // 生成したInstanceを適当な親のもとに配置
                  obj.transform.SetParent(badgePos.transform, false);
            }
            else
            {
                  obj.transform.SetParent(this.gameObject.transform, false);
                  RectTransform parentRectTransform = this.gameObject.GetComponent<RectTransform>();

                  Vector3[] worldPos = new Vector3[4];
                  parentRectTransform.GetWorldCorners(worldPos);

                  // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that
                  // order, so index 2 is the top-right corner; it is then moved left by
                  // worldOffsetX and down by worldOffsetY, 2 units each.
                  Vector3 worldCulsPos = worldPos[2];
                  worldCulsPos.x -= this.worldOffsetX;
                  worldCulsPos.y -= this.worldOffsetY;

                  obj.transform.position = worldCulsPos;
            }

            // 生成したバッジを保存する
            request.GameObject = obj;

            // 数字の場合ここで表示
            if (request.Type == Type.Number)
            {
                  // テキスト取得
                  List<GameObject> texts = obj.FindChildRecursively<TextMeshProUGUI>();
                  // Values of 0 or less show "!", 1 to 99 show the number, and 100 or more show
                  // "99+"; for example 150 becomes "99+".
                  if (texts.Count > 0)
                  {
                        if (request.Value <= 0)
                        {
                              texts[0].GetComponent<TextMeshProUGUI>().text = "!";
                        }
                        else if (request.Value < 100)
                        {
                              texts[0].GetComponent<TextMeshProUGUI>().text = request.Value + ""; ;
                        }
                        else
                        {
                              texts[0].GetComponent<TextMeshProUGUI>().text = "99+";
                        }
                  }
            }

            // リストに追加して表示を切り替える
            this.badgeList.Add(request);
            // Resetting the timer gives the newly shown badge a full switchTime before the next
            // switch.
            this.nowTime = this.switchTime;
            this.dispNextBadge();
      }

      // 次の表示するバッジを決める
      private Request getNextBadge()
      {
            Request result = null;
            if (this.badgeList.Count <= 0)
            {
                  return result;
            }
            if (this.badgeList.Count <= 1)
            {
                  result = this.badgeList[0];
            }
            else
            {
                  int currentIndex = 0;
                  for (int i = 0; i < this.badgeList.Count; i++)
                  {
                        // The loop finds the first active badge; if none is active, currentIndex
                        // stays 0.
                        if (!this.badgeList[i].GameObject.activeSelf)
                        {
                              continue;
                        }
                        currentIndex = i;
                        break;
                  }
                  // 次に写す
                  int nextIndex = currentIndex + 1;
                  // The index wraps, so with three badges and the last one shown, the first is
                  // next; with none active, the badge at index 1 is chosen.
                  if (nextIndex >= this.badgeList.Count)
                  {
                        nextIndex = 0;
                  }
                  result = this.badgeList[nextIndex];
            }
            return result;
      }

      // 次のバッジを表示する
      private void dispNextBadge()
      {
            // 次に表示するバッジ取得
            Request nextBadge = this.getNextBadge();
            if (nextBadge == null)
            {
                  return;
            }

            // 全部非表示してから一つだけ表示
            for (int i = 0; i < this.badgeList.Count; i++)
            {
                  // Every badge in the list already has its GameObject, because requests enter
                  // badgeList only in loadCallBack after instantiation.
                  this.badgeList[i].GameObject.SetActive(false);
            }
            nextBadge.GameObject.SetActive(true);
      }

      // 更新
      void Update()
      {
            if (this.badgeList.Count <= 0)
            {
                  return;
            }

            // 経過時間
            float deltaTime = Time.deltaTime;
            // The countdown runs on Time.deltaTime, so it follows game seconds whatever the frame
            // rate.
            this.nowTime -= deltaTime;

            // トータル経過時間が切り替え時間以上になったらバッジを切り替える
            if (this.nowTime < 0)
            {
                  // With a single badge, this shows the same one again.
                  this.dispNextBadge();
                  this.nowTime = this.switchTime;
      }
      }
}
