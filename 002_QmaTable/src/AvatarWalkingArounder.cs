/*
 * Places an avatar inside an x/z range, walks it between points and plays motions, and uses a
 * trigger sphere to find free spots. CreateCharacter must run first. It adds the collider and
 * rigidbody, then CoDeployCharacter tries random spots until the overlap list m_aCollider is
 * empty, loads the avatar unit and shows the name plate. After that, Walk, CoAnimation and
 * CoComunication drive the avatar through the shared status, which fires animation triggers and
 * lets an action cut a walk short. m_angle is the shared facing in degrees: CoRotate eases it and
 * SetCharaRotation applies it to the transform.
 */
using UnityEngine;
using static Master;
using System.Collections;
using System.Collections.Generic;
using System;

public class AvatarWalkingArounder : MonoBehaviour
{
	private SphereCollider m_collider = null;
	private QmaAvatarGameUnit m_unit = null;

	/// <summary>
	/// Current facing in degrees, measured the way GetAngle measures it; CoRotate eases it toward a
	/// target and SetCharaRotation turns it into the transform rotation.
	/// </summary>
	private float m_angle = -90.0f;
	/// <summary>
	/// Starts as ENTER, so the first assignment in CreateCharacter is no change and fires no
	/// animation trigger.
	/// </summary>
	private CHARA_STATUS m_status = CHARA_STATUS.ENTER;
	private Camera m_camera = null;
	/// <summary>
	/// Inclusive x/z bounds used both for random placement and for cutting a walk short; the y
	/// values are not read.
	/// </summary>
	private Vector3 m_enableMinViewPosition;
	private Vector3 m_enableMaxViewPosition;

	/// <summary>
	/// Colliders overlapping the trigger sphere right now; the placement searches read its Count
	/// one frame after moving, once the trigger callbacks have run.
	/// </summary>
	private List<Collider> m_aCollider = new List<Collider>();
	private Vector3 m_targetPosition = Vector3.zero;

	private bool m_isRotate = false;
	/// <summary>
	/// Handle of the rotation started by CoReturnCenter, kept so the next retry can stop it before
	/// starting another.
	/// </summary>
	private Coroutine m_CoRotate;

	private bool m_isReturnToCenter = false;

	private Rigidbody m_rigidBody;

	private GameObject m_namePlate;

	/// <summary>
	/// Must be set before deployment, because SetNamePlatePosition and GetDegreeToCenter use the
	/// camera directly.
	/// </summary>
	public Camera camera
	{
		set
		{
			m_camera = value;
		}
	}

	// アニメーションはランダムで交互に実行する
	private string[] motion_name =
	{
		"think",
		"correct",
		"pleasure"
	};

	public enum CHARA_STATUS
	{
		WALK,
		STAY,
		ACTION,
		NUM,
		ENTER = -1,
		COLLISION_ACTION = -2
	}

	public CHARA_STATUS status
	{
		get
		{
			return m_status;
		}
		// Only a change into STAY or WALK fires a trigger; ACTION, ENTER and COLLISION_ACTION just
		// store the value, so CoAnimation fires its own trigger.
		set
		{
			if (value != m_status)
			{
				switch (value)
				{
					case CHARA_STATUS.STAY:
						m_unit.SetAnimationTrigger("neutral");
						break;

					case CHARA_STATUS.WALK:
						m_unit.SetAnimationTrigger("walk");
						break;
				}
			}
			m_status = value;
		}
	}

	public Vector3 targetPos
	{
		get
		{
			return m_targetPosition;
		}
	}

	public void SetRange(Vector3 min_view_pos, Vector3 max_view_pos)
	{
		m_enableMinViewPosition = min_view_pos;
		m_enableMaxViewPosition = max_view_pos;
	}

	public void CreateCharacter(
		QmaEnums.CharaId chara_id
		, EquipSet equip
		, Vector3 min_view_pos
		, Vector3 max_view_pos
		, GameObject plate
		, bool bEnter = true)
	{

		SetRange(min_view_pos, max_view_pos);

		// コライダーを付与
		{
			// Trigger sphere of radius 0.5 raised 0.5 above the pivot; it reports overlaps without
			// pushing anything.
			m_collider = gameObject.AddComponent<SphereCollider>();
			m_collider.radius = 0.5f;
			m_collider.center = new Vector3(0, 0.5f);
			m_collider.isTrigger = true;
		}

		// Unity reports trigger contacts only when a rigidbody takes part; FreezeAll stops physics
		// from moving the avatar, so only this script positions it.
		m_rigidBody = gameObject.AddComponent<Rigidbody>();
		m_rigidBody.constraints = RigidbodyConstraints.FreezeAll;

		m_namePlate = plate;

		// キャラクターの作成
		status = CHARA_STATUS.ENTER;
		// Deployment runs over several frames, so m_unit and the final position are not ready when
		// this returns.
		StartCoroutine(CoDeployCharacter(chara_id, equip, bEnter));
	}

	/// <summary>
	/// 指定したポジションに向かって歩く
	/// </summary>
	/// <param name="target_position"></param>
	public bool Walk(Vector3 target_position)
	{
		// Exact vector equality: if the avatar already stands on the target, nothing starts and
		// false is returned. A new walk does not stop one already running.
		if (target_position == gameObject.transform.localPosition)
		{
			return false;
		}
		StartCoroutine(CoWalk(target_position));

		return true;
	}

	/// <summary>
	/// 指定したオブジェクトの周辺から空いている場所を探す
	/// </summary>
	/// <returns></returns>
	public IEnumerator CoSearchVacancyAround(Transform target)
	{
		// The target's own sphere is disabled during the search so that it does not count as an
		// obstacle around itself.
		SphereCollider collider = target.GetComponent<SphereCollider>();

		if (collider)
		{
			collider.enabled = false;
		}


		Vector3 start_pos = target.localPosition;

		// If every candidate overlaps something, the target's own position stays as the result.
		m_targetPosition = start_pos;

		yield return null;

		float distance = UnityEngine.Random.Range(35f, 50f);
		float diff_radian = 0.2f;
		float start_radian = Mathf.Atan2(start_pos.z, start_pos.x);

		// まず周辺の状況を確認する
		for (int i = 0; i < (2f / diff_radian); ++i)
		{
			// Angles are in half-turns and are multiplied by PI before Cos/Sin. A step of 0.2 is
			// 36 degrees, so ten steps cover a circle. For example, a start of 0 tries 0, 36, 72 …
			// 324 degrees.
			float radian = (start_radian + diff_radian * i) % 2f;
			// 配置する場所を決める
			gameObject.transform.localPosition = start_pos
				+ new Vector3(Mathf.Cos(radian * Mathf.PI), 0, Mathf.Sin(radian * Mathf.PI)) * distance;

			// Wait one frame so the trigger callbacks update m_aCollider for the new spot.
			yield return null;

			// 何かのオブジェクトに触れた状態なら次の場所を探す
			if (m_aCollider.Count == 0)
			{
				// 配置する場所を保存しておく
				m_targetPosition = gameObject.transform.localPosition;
				// The first free spot wins, and the avatar is left standing on it.
				break;
			}
		}

		if (collider)
		{
			collider.enabled = true;
		}

		yield return null;
    }

	/// <summary>
	/// 表示範囲内からランダムでキャラクターを配置する
	/// </summary>
	/// <returns></returns>
	private IEnumerator CoSearchVacancy()
	{
		//キャラの前の位置を保存しておく
		Vector3 prev_pos = gameObject.transform.localPosition;

		bool bCollision = true;

		yield return null;

		// Samples uniform random x/z inside the range at y 0 until a spot has no overlaps; the
		// spot found stays in m_targetPosition.
		while (bCollision)
		{
			float x = UnityEngine.Random.Range(m_enableMinViewPosition.x, m_enableMaxViewPosition.x);
			float z = UnityEngine.Random.Range(m_enableMinViewPosition.z, m_enableMaxViewPosition.z);
			// 配置する場所を決める
			m_targetPosition = new Vector3(x, 0, z);
			gameObject.transform.localPosition = m_targetPosition;

			// One frame for the trigger callbacks to report overlaps at the new spot.
			yield return null;

			// 何かのオブジェクトに触れた状態なら次の場所を探す
			bCollision = (m_aCollider.Count > 0);
		}

		// 元の位置に戻す
		gameObject.transform.localPosition = prev_pos;

		yield return null;
	}

	/// <summary>
	/// アニメーション再生
	/// </summary>
	/// <returns></returns>
	public IEnumerator CoAnimation(string anime_name = "")
	{
		// Re-entry guard: while an action is playing, further calls end at once and fire nothing.
		if (status == CHARA_STATUS.ACTION)
		{
			yield break;
		}
		// Setting ACTION also makes a running CoWalk stop at its next step.
		status = CHARA_STATUS.ACTION;

		// 最後にAct
		if (anime_name == string.Empty)
		{
			// The int overload of Random.Range excludes its upper bound, so one of the three
			// motions is picked.
			m_unit.SetAnimationTrigger(motion_name[UnityEngine.Random.Range(0, motion_name.Length)]);
		}
		else
		{
			m_unit.SetAnimationTrigger(anime_name);
		}

		// 再生が完了するまで時間がまつ
		yield return new WaitForSecondsRealtime(3.0f);

		// After a fixed 3 real seconds the status returns to STAY, which fires the neutral
		// trigger.
		status = CHARA_STATUS.STAY;
	}

	/// <summary>
	/// コリジョンにはいったら
	/// 触れているオブジェクトの配列に要素を追加
	/// </summary>
	/// <param name="other"></param>
	private void OnTriggerEnter(Collider other)
	{
		// Objects with this name are never recorded as overlaps.
		if (other.gameObject.name == "SearchObj")
		{
			return;
		}
		m_aCollider.Add(other);
	}

	/// <summary>
	/// コリジョンから出たら
	/// 触れているオブジェクトの要素を削除
	/// </summary>
	/// <param name="other"></param>
	private void OnTriggerExit(Collider other)
	{
		// Removes every entry of the leaving object, matched by instance id, and also entries
		// whose collider was destroyed, since those compare equal to null.
		m_aCollider.RemoveAll((i) => (i == null) || (i.gameObject.GetInstanceID() == other.gameObject.GetInstanceID()));
	}

	private IEnumerator CoWalk(Vector3 target_position)
	{
		status = CHARA_STATUS.WALK;

		Vector3 start_pos = gameObject.transform.position;
		// Squared distance; the loop runs while it exceeds arrivalDist, so a walk to a point
		// within 1 unit does not move at all.
		float distance = (start_pos - target_position).sqrMagnitude;
		float	arrivalDist = 1.0f;
		// Travel time is the length divided by a random speed of 2 to 4 units per second. For
		// example, 12 units at speed 3 gives a move_time of 4.
		float	move_time = Mathf.Sqrt(distance) / UnityEngine.Random.Range(2f, 4f);
		float	now_time = 0;
		Vector3 vec = target_position - start_pos;
		// Acceleration is chosen so the first half of the time covers half the way, since
		// speed·(T/2)² = vec/2. With a length of 12 and T of 4, speed is 1.5, and at t = 2 the
		// avatar is 6 units along.
		Vector3 speed = 2f * vec / (move_time * move_time);
		Vector3 start_position = gameObject.transform.localPosition;
		Vector3 curve = new Vector3(UnityEngine.Random.Range(0f, 5f), 0, UnityEngine.Random.Range(0f, 5f));

		// Turns toward the target in 0.2 seconds before moving.
		yield return CoRotate(GetAngle(gameObject.transform.localPosition, target_position), 0.2f);

		while (arrivalDist < distance)
		{
			now_time += Time.deltaTime;

			Vector3 move = Vector3.zero;
			move += curve * Mathf.Pow(Mathf.Sin(now_time / move_time), 2);

			if(now_time < move_time / 2)
			{
				move = start_position + speed * Mathf.Pow(now_time, 2);
			}
			else
			{
				// The second half mirrors the first and eases out, so the position reaches
				// target_position at t = move_time.
				move = target_position - speed * Mathf.Pow(move_time - now_time, 2);
			}

			// 視野の範囲内なら移動
			if (!IsInCamera(move))
			{
				// A point outside the range ends the walk at the last point inside it, and the
				// status still becomes STAY.
				break;
			}

			// Heading from the current point to the next one, so the avatar faces along the path.
			m_angle = GetAngle(gameObject.transform.localPosition, move);

			gameObject.transform.localPosition = move;

			SetNamePlatePosition();

			SetCharaRotation(m_angle);

			distance = (target_position - gameObject.transform.localPosition).sqrMagnitude;

			// 移動終了判定
			if(distance < (move - target_position).sqrMagnitude)
			{
				gameObject.transform.localPosition = target_position;

				SetNamePlatePosition();
				break;
			}

			// An action that starts during the walk ends it here without setting STAY; CoAnimation
			// restores the status later.
			if(status == CHARA_STATUS.ACTION)
			{
				yield break;
			}

			yield return null;
		}

		status = CHARA_STATUS.STAY;
		// Normalises the facing to 0..360, so -90 becomes 270.
		m_angle = (m_angle + 360) % 360;
		SetCharaRotation(m_angle);

		if (m_angle > 0.0f || m_angle < 180.0f)
		{
			// Finishes by turning to a random facing between 180 and 360 degrees over 0.2 seconds.
			float angle = UnityEngine.Random.Range(180.0f, 360.0f);
			yield return CoRotate(angle, 0.2f);
		}
	}

	private IEnumerator CoDeployCharacter(QmaEnums.CharaId chara_id, EquipSet equip, bool bEnter)
	{
		// The placement search puts the transform back where it was, so the spot it found is
		// applied on the next line.
		yield return CoSearchVacancy();

		gameObject.transform.localPosition = m_targetPosition;

		// The unit component is added only once, so a repeated deployment reuses it.
		if (m_unit == null)
		{
			m_unit = gameObject.AddComponent<QmaAvatarGameUnit>();
		}

		m_unit.LoadWithGameSetting(
			chara_id
			, equip
			, false
			, CharaVoiceController.LoadType.Menu
		);

		// Lets the shadow follow the avatar's transform.
		UnitShadow shadow = m_unit.GetComponentInChildren<UnitShadow>();
		if (shadow)
		{
			shadow.objChara = m_unit.gameObject.transform;
		}

		SetCharaRotation(m_angle);
		SetNamePlatePosition();

		// エントリー演出再生
		if (bEnter)
		{
			yield return CoAnimation("enter");
		}
		else
		{
			status = CHARA_STATUS.STAY;
		}

		// The name plate is shown only after the 3-second entry motion or, without an entry, at
		// once.
		m_namePlate.SetActive(true);
	}

	private IEnumerator CoRotate(float angle, float sec=0)
	{
		m_isRotate = true;
		if (sec == 0)
		{
			// A duration of 0 means a random turn time of 1 to 7 seconds.
			sec = UnityEngine.Random.Range(1f, 7f);
		}

		// Constant speed in degrees per second. For example, turning from -90 to 0 in 0.2 s is 450
		// per second. Equal angles give 0, and the loop does not run.
		float add_angle = (angle - m_angle) / sec;

		while (m_angle != angle)
		{
			m_angle += add_angle * Time.deltaTime;

			// Clamps an overshoot to the target, so the loop can end on exact equality.
			if (add_angle < 0f)
			{
				if (m_angle < angle)
				{
					m_angle = angle;
				}
			}
			else
			{
				if (m_angle > angle)
				{
					m_angle = angle;
				}
			}

			SetCharaRotation(m_angle);

			// Advances once per frame at the end of the frame.
			yield return new WaitForEndOfFrame();
		}

		m_isRotate = false;
	}

	public IEnumerator CoComunication(Vector3 target_pos)
	{
		// Faces the other position, then starts the otsukare motion without waiting for it.
		yield return CoRotate(GetAngle(gameObject.transform.localPosition, target_pos), 0.2f);

		StartCoroutine(CoAnimation("otsukare"));
	}

	private float GetDegreeToCenter(Vector3 pos)
	{
		// Picks a random point near the middle of the view: viewport x 0.3–0.7, y 0.5, depth
		// nearClip plus 20–40% of the clip range (the int Range gives 2, 3 or 4). For example,
		// near 1, far 101 and 3 give a depth of 31.
		Vector3 view_position = new Vector3(UnityEngine.Random.Range(0.3f, 0.7f), 0.5f,
			((m_camera.farClipPlane - m_camera.nearClipPlane) * UnityEngine.Random.Range(2, 5) / 10f + m_camera.nearClipPlane));
		Vector3 v = m_camera.ViewportToWorldPoint(view_position);

		return GetAngle(pos, v);
	}

	private float GetAngle(Vector3 pos, Vector3 target_pos)
	{
		// Heading in degrees from +x toward +z, in -180..180, with y ignored. A target along +x
		// gives 0 and one along +z gives 90.
		float dx = target_pos.z - pos.z;
		float dy = target_pos.x - pos.x;

		float rad = UnityEngine.Mathf.Atan2(dx, dy);

		float degreeAngle = rad * 180 / Mathf.PI;

		return degreeAngle;
	}

	private IEnumerator CoReturnCenter()
	{
		m_isReturnToCenter = true;

		int retry = 0;

		// Every 5 real seconds it restarts the turn toward a fresh random centre point, each retry
		// 0.5 s shorter: 3, 2.5, 2 … At retry 6 the duration is 0, which CoRotate turns into a
		// random 1–7 s.
		while (m_isReturnToCenter)
		{
			if(m_CoRotate != null)
			{
				StopCoroutine(m_CoRotate);
			}

			m_CoRotate = null;

			m_CoRotate = StartCoroutine(CoRotate(GetDegreeToCenter(gameObject.transform.localPosition), 3.0f - (retry * 0.5f)));

			retry++;

			yield return new WaitForSecondsRealtime(5.0f);
		}
	}

	private void SetCharaRotation(float angle)
	{
		// Walking and other states use different fixed offsets, so a status change takes effect
		// only on the next call.
		if (status == CHARA_STATUS.WALK)
		{
			gameObject.transform.localRotation = Quaternion.AngleAxis(-(angle + 250), Vector3.up);
		}
		else
		{
			gameObject.transform.localRotation = Quaternion.AngleAxis(-(angle + 210), Vector3.up);
		}
	}

	private bool IsInCamera(Vector3 pos)
	{
		// Inclusive box test on x and z only.
		return (pos.x >= m_enableMinViewPosition.x)
			&& (pos.x <= m_enableMaxViewPosition.x)
			&& (pos.z >= m_enableMinViewPosition.z)
			&& (pos.z <= m_enableMaxViewPosition.z);
	}

	private void SetNamePlatePosition()
	{
		Transform trans = m_namePlate.transform;
		Vector2 local_pos;
		// Projects the avatar's position to the screen, then converts it into the plate parent's
		// local rect. That parent must carry both a RectTransform and a Canvas.
		Vector3 screen_pos = m_camera.WorldToScreenPoint(gameObject.transform.localPosition);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(
			trans.parent.GetComponent<RectTransform>(),
			screen_pos,
			trans.parent.GetComponent<Canvas>().worldCamera,
			out local_pos);
		// Places the plate 300 units above the projected point.
		local_pos += new Vector2(0, 300);
		trans.localPosition = local_pos;
	}

	private void OnDestroy()
	{
		// The plate is owned by this avatar and is destroyed with it.
		if (m_namePlate != null)
		{
			Destroy(m_namePlate);
		}
	}
}
