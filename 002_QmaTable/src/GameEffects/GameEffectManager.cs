/*
 * Manages the battle's floating damage and recovery texts and plays one-shot effect prefabs. Fly
 * texts are pooled: Awake fills two queues from children already under _flyTextParent, each Show
 * call takes one from its queue or creates a new one, and the completion callback reparents the
 * text and enqueues it again. The static coroutines load a prefab, instantiate it under the given
 * parent, configure it, wait for its Animator to finish and then destroy it. The training point
 * effect differs: it launches one ball per player along a curve and resumes once four arrivals
 * have been counted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameEffects
{
	public class GameEffectManager : MonoBehaviour
	{
		[SerializeField]
		private Transform _flyTextParent = null;

		/// <summary>
		/// Pool of GameFlyTextPlayer instances used by ShowDamageFlyTextToEnemy; it grows to the
		/// peak number shown at once, because it is refilled only by the completion callback.
		/// </summary>
		private Queue<GameFlyTextPlayer> _flyTextToEnemy = new Queue<GameFlyTextPlayer>();
		/// <summary>
		/// Pool of GameFlyTextEnemy instances used by ShowFlyTextToPlayer.
		/// </summary>
		private Queue<GameFlyTextEnemy> _flyTextToPlayer = new Queue<GameFlyTextEnemy>();

		/// <summary>
		/// GetComponentsInChildren without includeInactive finds only active children, so
		/// pre-placed texts must start active to join a pool; each one found is hidden here until
		/// it is shown.
		/// </summary>
		private void Awake()
		{
			// 利用するフライテキスト生成
			GameFlyTextPlayer[] fp = _flyTextParent.GetComponentsInChildren<GameFlyTextPlayer>();
			for (int i = 0; i < fp.Length; ++i)
			{
				fp[i].gameObject.SetActive(false);
				_flyTextToEnemy.Enqueue(fp[i]);
			}

			GameFlyTextEnemy[] fe = _flyTextParent.GetComponentsInChildren<GameFlyTextEnemy>();
			for (int i = 0; i < fe.Length; ++i)
			{
				fe[i].gameObject.SetActive(false);
				_flyTextToPlayer.Enqueue(fe[i]);
			}
		}

		public void ShowDamageFlyTextToEnemy(Transform parent, Vector3 pos, GameFlyTextPlayer.ElementInfo info, bool isAdditional)
		{
			GameFlyTextPlayer flyText = null;
			// An empty pool is never an error: a new instance is created under the target parent
			// instead.
			if (_flyTextToEnemy.Count > 0)
			{
				flyText = _flyTextToEnemy.Dequeue();
			}
			else
			{
				flyText = GameFlyTextPlayer.Create(parent);
			}

			// The callback puts the finished text back under _flyTextParent with
			// worldPositionStays false and re-enqueues it, so the next request can reuse it.
			flyText.Show(parent, pos, info, isAdditional, (text) =>
			{
				if (text == null)
				{
					return;
				}

				GameFlyTextPlayer temp = text as GameFlyTextPlayer;
				if (temp != null)
				{
					temp.gameObject.transform.SetParent(_flyTextParent, false);
					_flyTextToEnemy.Enqueue(temp);
				}
			});
		}

		/// <summary>
		/// Bypasses the pool: the created text gets no return callback, and its world position is
		/// set directly.
		/// </summary>
		public static void CreateDamageFlyTextToEnemy(Transform parent, Vector3 pos, GameFlyTextPlayer.ElementInfo info, bool isAdditional)
		{
			GameFlyTextPlayer flyText = GameFlyTextPlayer.Create(parent, info, isAdditional);
			flyText.transform.position = pos;
		}

		private void ShowFlyTextToPlayer(Transform parent, GameFlyTextEnemy.ElementInfo info)
		{
			GameFlyTextEnemy flyText = null;
			if (_flyTextToPlayer.Count > 0)
			{
				flyText = _flyTextToPlayer.Dequeue();
			}
			else
			{
				flyText = GameFlyTextEnemy.Create(parent);
			}

			// GameFlyTextBase.Update deactivates the text and invokes this callback once its
			// animation passes normalizedTime 1, which returns the text to _flyTextToPlayer.
			flyText.Show(parent, info, (text) =>
				{
					if (text == null)
					{
						return;
					}

					GameFlyTextEnemy temp = text as GameFlyTextEnemy;
					if (temp != null)
					{
						temp.gameObject.transform.SetParent(_flyTextParent, false);
						_flyTextToPlayer.Enqueue(temp);
					}
				});
		}

		/// <summary>
		/// プレイヤー側へのダメージ表示
		/// </summary>
		public void ShowDamageFlyTextToPlayer(Transform parent, uint damage, uint block, bool guts)
		{
			// Only damage, block and guts are set; the other fields stay zero or false, so the
			// info setter resets their animator triggers.
			GameFlyTextEnemy.ElementInfo info = new GameFlyTextEnemy.ElementInfo();
			info.damage = damage;
			info.block = block;
			info.guts = guts;

			ShowFlyTextToPlayer(parent, info);
		}

		/// <summary>
		/// 回復時フライテキスト
		/// </summary>
		public void ShowRecoveryFlyText(Transform parent, uint recovery, uint skillBonus)
		{
			// Only heal and skillBonus are set; everything else keeps its default, so no block or
			// guts trigger fires.
			GameFlyTextEnemy.ElementInfo info = new GameFlyTextEnemy.ElementInfo();
			info.heal = recovery;
			info.skillBonus = skillBonus;

			ShowFlyTextToPlayer(parent, info);
		}

		private static void CreateEffectFromPrefabName(Transform parent, string path)
		{
			// Passes null as the third argument, so no extra value is supplied to
			// GameEffect.CreateSingle.
			GameEffect.CreateSingle(path, parent, null);
		}

		/// <summary>
		/// 回復エフェクト再生
		/// </summary>
		public static void CreateRecoveryEffect(Transform parent)
		{
			CreateEffectFromPrefabName(parent, "Prefab/ef/ef_regeneration");
		}
		
		/// <summary>
		/// ステータス上昇エフェクト再生
		/// </summary>
		public static void CreateStatusUpEffect(Transform parent)
		{
			CreateEffectFromPrefabName(parent, "Prefab/sk/sk_charaChage");
		}

		/// <summary>
		/// スペシャルゲージ上昇エフェクト再生
		/// </summary>
		public static void CreateSpGaugeUpEffect(Transform parent)
		{
			CreateEffectFromPrefabName(parent, "Prefab/sk/sk_manaChage");
		}

		/// <summary>
		/// プレハブパスから作成
		/// </summary>
		/// <returns>The game object from prefab path.</returns>
		/// <param name="path">Path.</param>
		/// <param name="parent">Parent.</param>
		public static GameObject CreateGameObjectFromPrefabPath(string path, Transform parent)
		{
			// Loads the prefab through AbUtil, instantiates it as a child of parent and zeroes its
			// local position, so the instance sits at the parent's origin.
			GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(path);
			GameObject inst = GameObject.Instantiate(prefab, parent);
			inst.transform.localPosition = Vector3.zero;

			return inst;
		}

		/// <summary>
		/// マルチ UI 敵出現エフェクト 再生
		/// </summary>
		/// <returns>The multi enemy in ui effect.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="indexFromLeft">Index from left.</param>
		public static IEnumerator PlayMultiEnemyInUiEffect(Transform parent, int indexFromLeft)
		{
			string prefabPath = "SceneData/GamePlay/Multi/prefab/Multi_enemyIN_2D.prefab";
			GameObject obj = CreateGameObjectFromPrefabPath(prefabPath, parent);
			Animator anim = obj.GetComponent<Animator>();

			string triggerName = string.Empty;
			// Indices 0 to 3 map to triggers "chara01" to "chara04" (index 2 gives "chara03"); any
			// other value, including negatives, plays "Unison".
			if (0 <= indexFromLeft && indexFromLeft < 4)
			{
				triggerName = string.Format("chara{0:D2}", indexFromLeft + 1);
			}
			else
			{
				triggerName = "Unison";
			}

			anim.SetTrigger(triggerName);
			// The object is destroyed only after the Animator reports its animation has ended, so
			// a caller that yields on this coroutine waits for the whole effect.
			yield return Utils.WaitAnimEnd(anim);

			Object.Destroy(obj);
			yield break;
		}

		/// <summary>
		/// マルチ 3D Zako 敵出現エフェクト 再生
		/// </summary>
		/// <returns>The multi zako in3 d effect.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="fragmentsId">Fragments identifier.</param>
		/// <param name="srtPos">Srt position.</param>
		/// <param name="srtRot">Srt rot.</param>
		/// <param name="srtScale">Srt scale.</param>
		public static IEnumerator PlayMultiZakoIn3DEffect(Transform parent, uint fragmentsId, Vector3? srtPos = null, Quaternion? srtRot = null, Vector3? srtScale = null)
		{
			string prefabPath = "SceneData/GamePlay/Multi/prefab/Multi_enemyIN_3D_zako.prefab";
			GameObject obj = CreateGameObjectFromPrefabPath(prefabPath, parent);
			// Position and rotation overrides are applied in world space, while scale is local;
			// each override is applied only when the nullable argument has a value.
			if (srtPos != null){
				obj.gameObject.transform.position = (Vector3) srtPos;
			}
			if (srtRot != null){
				obj.gameObject.transform.rotation = (Quaternion) srtRot;
			}
			if (srtScale != null){
				obj.gameObject.transform.localScale = (Vector3) srtScale;
			}
			Animator anim = obj.GetComponent<Animator>();

			// サムネイルを生成・設定
			QmaTableTypes.FragmentsDetail detail = QmaTable.FragmentsAccessor.GetInstance().Find(fragmentsId);
			// The thumbnail is built under the prefab's "card/card_root" child, so it moves with
			// the animated card and is destroyed with the object.
			Transform attach = obj.transform.Find("card/card_root");
			Thumbnail.FragmentsThumbnail thumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(attach, Thumbnail.Factory.ThumbnailSize.Normal);
			thumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Battle;
			thumbnail.UseLuminous = true;
			thumbnail.SetFromDetail(detail);

			yield return Utils.WaitAnimEnd(anim);

			Object.Destroy(obj);
			yield break;
		}

		/// <summary>
		/// マルチ 3D Boss 敵出現エフェクト エフェクト 再生
		/// </summary>
		/// <returns>The multi zako in3 d effect.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="fragmentsId">Fragments identifier.</param>
		/// <param name="srtPos">Srt position.</param>
		/// <param name="srtRot">Srt rot.</param>
		/// <param name="srtScale">Srt scale.</param>
		public static IEnumerator PlayMultiBossIn3DEffect(
			Transform parent, uint[] fragmentsId, Vector3? srtPos = null, Quaternion? srtRot = null, Vector3? srtScale = null)
		{
			string prefabPath = "SceneData/GamePlay/Multi/prefab/Multi_enemyIN_3D_boss.prefab";
			GameObject obj = CreateGameObjectFromPrefabPath(prefabPath, parent);
			if (srtPos != null){
				obj.gameObject.transform.position = (Vector3) srtPos;
			}
			if (srtRot != null){
				obj.gameObject.transform.rotation = (Quaternion) srtRot;
			}
			if (srtScale != null){
				obj.gameObject.transform.localScale = (Vector3) srtScale;
			}
			Animator anim = obj.GetComponent<Animator>();

			// Each id gets its own card slot numbered from 1: index 0 uses
			// "start/card/card01/card_root" and index 1 uses "card02".
			for (int idx = 0; idx < fragmentsId.Length; ++idx)
			{
				Transform pathAttach = obj.transform.Find(string.Format("start/card/card{0:D2}/card_root", idx + 1));
				// サムネイルを生成・設定
				QmaTableTypes.FragmentsDetail detail = QmaTable.FragmentsAccessor.GetInstance().Find(fragmentsId[idx]);
				Thumbnail.FragmentsThumbnail thumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(pathAttach, Thumbnail.Factory.ThumbnailSize.Normal);
				thumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Battle;
				thumbnail.UseLuminous = true;
				thumbnail.SetFromDetail(detail);
			}

			yield return Utils.WaitAnimEnd(anim);

			Object.Destroy(obj);
			yield break;
		}

		/// <summary>
		/// 育成ポイント獲得エフェクト再生
		/// </summary>
		/// <param name="stageAttach">赤い円(エフェクト発生起点)</param>
		/// <param name="emitPos">エフェクト発生起点の座標</param>
		/// <param name="playerPositions">獲得先(インスタンス化したキャラ)のポジション</param>
		/// <param name="callback">エフェクト終わったタイミングで呼ばれるコールバック</param>
		public static IEnumerator PlayTrainingPointEffect(
			Transform stageAttach,
			Vector3 emitPos,
			Transform[] playerPositions,
			System.Action callback)
		{
			// Passed to each ball as its move time.
			var smoothStepsValue = 0.5f;

			// Both prefabs are loaded once and shared by every ball and every arrival effect.
			var ballPrefab = AbUtil.CreateResourceDefault<GameObject>("SceneData/GamePlay/Multi/prefab/Multi_openPoint.prefab");
			var getEffectPrefab = AbUtil.CreateResourceDefault<GameObject>("SceneData/GamePlay/Multi/prefab/Multi_openPoint_Get.prefab");

			var moveEndCnt = 0;

			for (int i = 0; i < playerPositions.Length; ++i)
			{
				// Each ball follows three points: the emit position, a bent control point and the
				// player's position. The offset from emit to player is diff.
				var diff = playerPositions[i].transform.position - emitPos;
				var ctlPointLeft = emitPos;
				// For i 0 the control point is emitPos + 10% of diff +
				// Euler(-185,0,0)·(0,0.5,1)·2.3; for i 1 the angle is -175 and the length 1.8.
				if (i <= 1)//一つ目、二つ目の制御点は左側にカーブする形
				{
					ctlPointLeft += diff * 0.1f;
					var rot = Quaternion.Euler(-185f + 10 * i, 0, 0);
					var forward = new Vector3(0, 0.5f, 1);
					ctlPointLeft += rot * forward * (2.3f - 0.5f * i);
				}
				else //三つ目、四つ目は右側にカーブする形
				{
					// For i 2 the control point is emitPos + 5% of diff +
					// Euler(140,0,0)·(0,0.5,-1)·3.4; for i 3 the angle is 120 and the length 4.2.
					ctlPointLeft += diff * 0.05f;
					var rot = Quaternion.Euler(180f - 20f * i, 0, 0);
					var backward = new Vector3(0, 0.5f, -1);
					ctlPointLeft += rot * backward * (1.8f + 0.8f * i);
				}

				var ctlPoints = new List<Vector3>() { emitPos, ctlPointLeft, playerPositions[i].transform.position };

				// Only the first ball gets a sound label; the others pass an empty string.
				var Label = i == 0 ? "SD_T_CHANGE" : string.Empty;
				// Copied into locals inside the loop so that each closure captures its own
				// player's transform as the arrival effect's parent.
				var prefab = getEffectPrefab;
				var parent = playerPositions[i].transform;
				EmitTrainingPointEffect(ballPrefab, stageAttach, ctlPoints, smoothStepsValue, Label, obj =>
					{
						// Each arrival adds one to the shared counter and spawns the get effect
						// under that player's transform.
						moveEndCnt++;
						GameObject.Instantiate(prefab, parent);
					});
			}

			// Resumes only once the counter reaches four, then invokes the caller's callback.
			yield return new WaitWhile(() => moveEndCnt < 4);

			callback();
		}

		private static void EmitTrainingPointEffect(
			GameObject prefab,
			Transform parent,
			List<Vector3> ctrlPoints,
			float moveTime,
			string soundLabel,
		  TreasureBallController.CallBack cb)
		{
			// Instantiates the ball under the stage attach point; the sound label is set on the
			// added controller before Play, so it is in place when the movement starts.
			var obj = GameObject.Instantiate(prefab, parent);
			var controller = obj.AddComponent<TreasureBallController>();
			controller._soundLabel = soundLabel;
			controller.Play(ctrlPoints.ToArray(), moveTime, cb);
		}
		
		/// <summary>
		/// Unlike the other effect coroutines, this one uses the GameObject overload of
		/// Utils.WaitAnimEnd and does not look up an Animator itself.
		/// </summary>
		public static IEnumerator PlayPreUnisonClearBonus(Transform parent)
		{
			string prefabPath = "SceneData/GamePlay/Multi/prefab/Multi_UnisonClearBonus.prefab";
			GameObject obj = CreateGameObjectFromPrefabPath(prefabPath, parent);

			yield return Utils.WaitAnimEnd(obj);
			
			Object.Destroy(obj);
		}
	}
}
