/*
 * Exercises an EnemyBody's animations and effects from keys, public test methods and animation
 * event callbacks. Start reloads the player's avatar with its own current part ids. Each frame, a
 * released key among L, I, D, A and B plays one enemy animation, and isCurrentAnimEnd mirrors
 * whether playback has ended. Hit events from the enemy spawn an effect on the player and start a
 * delayed damage reaction; the In, Loop, Attack, Damage and Destroy test methods also fire camera
 * triggers while isCameraRendou is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 敵のgui制御を試験するためのコードです。
/// </summary>
public class EnemyTest : MonoBehaviour
{
	/// <summary>
	/// Serialized description of one node of a special skill effect: stage, UI and character
	/// objects, attach names, and the side the camera focuses on.
	/// </summary>
	[Serializable]
	public class SpSKillEffectResourceNode
	{
		public GameObject stage;
		public string stageAttach;
		public GameObject ui;
		public GameObject chara;
		public string uiAttach;
		public CameraFocusPosition camPos;

		public enum CameraFocusPosition
		{
			Left,
			Right
		}
	}

	[Serializable]
	public class SpSkillEffectResource
	{
		public string name;
		public SpSKillEffectResourceNode[] res;
	}

	public EnemyBody enemy;
	public GameObject player;
	public Animator animatorCamera;
	public bool isCameraRendou = true;
	public Canvas canvas;
	public Transform stage;
	public Transform[] playerPoses = new Transform[ 4 ];

	public bool isCurrentAnimEnd;

	public SpSkillEffectResource[] spSkillResources;
	/// <summary>
	/// Builds a new list of the resource names in array order on every read; it would throw if
	/// spSkillResources were null.
	/// </summary>
	public List<string> spSkillNames
	{
		get
		{
			List<string> ret = new List<string>();
			for (int i = 0; i < spSkillResources.Length; ++i)
			{
				ret.Add(spSkillResources[i].name);
			}
			return ret;
		}
	}

	private void Awake()
	{
	}

	void Start()
	{
		QmaAvatarUnit avatar = player.GetComponentInChildren<QmaAvatarUnit>();
		// Passes the avatar's own ids back into Load, so the avatar reloads with the parts already
		// set on it and the Nongenre quiz genre.
		avatar.Load(
			avatar.idChara,
			avatar.idBody,
			avatar.idAccHandR,
			avatar.idAccHandL,
			avatar.idAccHead0,
			avatar.idAccHead1,
			avatar.idAccHead2,
			avatar.idAccHead3,
			avatar.idAccBody,
			avatar.idAccWest,
			avatar.idAccBack,
			avatar.idAccHip,
			avatar.idAccWhole,
			QmaEnums.QuizGenre.Nongenre);
	}

	void Update()
	{
		// The else-if chain starts at most one animation per frame; L wins if several of these
		// keys are released together.
		if (Input.GetKeyUp(KeyCode.L))
		{
			enemy.Play(EnemyBody.Anime.Loop);
		}
		else if (Input.GetKeyUp(KeyCode.I))
		{
			enemy.Play(EnemyBody.Anime.In);
		}
		else if (Input.GetKeyUp(KeyCode.D))
		{
			enemy.Play(EnemyBody.Anime.Damage);
		}
		else if (Input.GetKeyUp(KeyCode.A))
		{
			enemy.Play(EnemyBody.Anime.Attack);
		}
		else if (Input.GetKeyUp(KeyCode.B))
		{
			enemy.Play(EnemyBody.Anime.Destroy);
		}

		this.isCurrentAnimEnd = enemy.IsPlayEnd();
	}

	/// <summary>
	/// param[0] selects the event. For "hit", param[1] is the effect path and optional param[3] is
	/// the knockback delay in seconds, so a hit event needs at least two entries. For example,
	/// {"hit", "fx", "X", "0.5"} spawns fx on the player and fires its damage trigger 0.5 s later.
	/// </summary>
	public void CbAnimationCallback(AnimationEvent ae, string[] param)
	{
		// 敵の与ダメアニメーション.
		if (param[0].CompareTo("hit") == 0) // 固定値.
		{
			Transform attachmentTarget = null;

			if (3 <= param.Length)
			{
				GameObject attachmentObject = GameObject.Find(param[2]);
				attachmentTarget = null != attachmentObject ? attachmentObject.transform : player.transform;
			}
			else
			{
				attachmentTarget = player.transform;
			}

			// 被弾演出生成.
			GameEffect.CreateSingle(param[1], player.transform, null);

			// プレイヤー側もヒットリアクション開始.
			if (4 <= param.Length)
			{
				// float.Parse uses the current culture and throws on text that is not a number.
				StartCoroutine(this.PlayerKnockback(float.Parse(param[3])));
			}
			else
			{
				StartCoroutine(this.PlayerKnockback(0.0f));
			}
		}
	}

	private IEnumerator PlayerKnockback(float delay)
	{
		yield return new WaitForSeconds(delay);

		player.GetComponentInChildren<QmaAvatarUnit>().SetAnimationTrigger("magic_damage");
	}

	/// <summary>
	/// Only "hit" events react, by playing the enemy's damage animation; any other first parameter
	/// is ignored.
	/// </summary>
	public void SpSkillEffectCallback(AnimationEvent animEvent, string[] param)
	{
		if (param[0].CompareTo("hit") == 0)
		{
			// ダメージ被弾.
			this.enemy.Play(EnemyBody.Anime.Damage);
		}
	}

	public void TestEffect()
	{
		GameEffect ge = GameEffect.CreateSingle(
			"Prefab/hit/hit_slashing",
			this.enemy.GetHitEffectTransform());
		ge.transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);
	}

	public void TestPlayCutIn()
	{
		this.enemy.Play(EnemyBody.Anime.CutIn);
	}

	/// <summary>
	/// The In, Damage and Destroy tests fire the camera's attack trigger, while Loop and Attack
	/// fire idle.
	/// </summary>
	public void TestPlayIn()
	{
		if (this.isCameraRendou)
		{
			this.animatorCamera.SetTrigger("attack");
		}
		this.enemy.Play(EnemyBody.Anime.In);
	}

	public void TestPlayLoop()
	{
		if (this.isCameraRendou)
		{
			this.animatorCamera.SetTrigger("idle");
		}
		this.enemy.Play(EnemyBody.Anime.Loop);
	}

	public void TestPlayAttack()
	{
		if (this.isCameraRendou)
		{
			this.animatorCamera.SetTrigger("idle");
		}
		this.enemy.Play(EnemyBody.Anime.Attack);
	}

	public void TestPlayDamage()
	{
		if (this.isCameraRendou)
		{
			this.animatorCamera.SetTrigger("attack");
		}
		this.enemy.Play(EnemyBody.Anime.Damage);
	}

	public void TestPlayDestroy()
	{
		if (this.isCameraRendou)
		{
			this.animatorCamera.SetTrigger("attack");
		}
		this.enemy.Play(EnemyBody.Anime.Destroy);
	}

	public void TestPlayAnger()
	{
		this.enemy.PlayEffectLoop(EnemyBody.LoopEffect.Anger);
	}

	public void TestStopAnger()
	{
		this.enemy.StopEffectLoop(EnemyBody.LoopEffect.Anger);
	}

	public void TestSetZako()
	{
		this.enemy.kind = EnemyBody.Kind.Zako;
	}

	public void TestSetBoss()
	{
		this.enemy.kind = EnemyBody.Kind.Boss;
	}

	public void TestSetRare()
	{
		this.enemy.rarity = EnemyBody.Rarity.Rare;
	}

	public void TestSetNotRare()
	{
		this.enemy.rarity = EnemyBody.Rarity.Normal;
	}

	public void TestPingEnemyBody()
	{
	}
}
