/*
 * Holds the battle stage's scene references and drives the four player units as a group.
 * LoadPlayers must run first: it binds each party member's view slot to a BattleUnitPlayer and
 * waits for every avatar load to finish. It then either fills the name plates (multi mode) or
 * hides them. Most other methods fetch units by origin index through the party's origin-to-view
 * mapping, so they need players and m_Party to be set. The motion coroutines trigger an animation
 * on all four units and then wait on each one, while LateUpdate keeps the name plates following
 * the players in multi mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using GameEffects;

[ExecuteInEditMode]
public class GamePlayStage : MonoBehaviour
{
	public GamePlayCamera	stageCamera = null;
	public GameStageBgManager	stageBg = null;
	public GameWipe wipe = null;
	public GameRoomNumber roomNumber = null;
	
	[Header("プレイヤー配置")]	
	public Transform[]	objPlayerIdlePositions = null;
	public Transform[]	objPlayerAttackPositionsShort = null;
	public Transform[]	objPlayerAttackPositionsLong = null;
	public Transform	objPlayersDamage = null;
	public GameObject[]		objPlayers = null;
    [Header("敵配置")]
	public Transform	objEnemyPos = null;
    public GameObject   objDropBox = null;

    [Header("びっくりマークふき出し")]
	[SerializeField] private GameObject		m_objBalloon = null;

    [Header("フライテキスト")]
    [SerializeField] private GameEffects.GameFlyTextStandby m_objFlyTextStandby = null;
    public GameEffects.GameFlyTextStandby flyTextStandby { get { return m_objFlyTextStandby; } }

    [Header("エフェクト管理")]
    [SerializeField] private GameEffects.GameEffectManager m_gameEffectManager = null;
    public GameEffects.GameEffectManager gameEffectManager { get { return m_gameEffectManager; } }

    private bool m_bMultiMode = false;

    /// <summary>
    /// Set by LoadPlayers and used to map origin indexes to view slots.
    /// </summary>
    private BattleParty m_Party = null;
    /// <summary>
    /// Sized from objPlayers but filled only up to the party's member count. It stays null until
    /// LoadPlayers runs, which the lookup methods check for.
    /// </summary>
    private BattleUnitPlayer[] players = null;
    [Header("マルチ時のプレイヤー名")]
    [SerializeField] private GameObject[] m_PlayerName = new GameObject[4];
    [SerializeField] private Vector3 m_vPlayerNameOffset = Vector3.zero;

    public IEnumerator LoadPlayers(BattleParty party, bool bMultiMode)
    {
        m_Party = party;
        players = new BattleUnitPlayer[objPlayers.Length];
        var asyncList = new QmaAvatarUnit.AsyncParameter[party.GetMemberCount()];
        for (int i = 0; i < party.GetMemberCount(); i++)
        {
            players[i] = objPlayers[i].GetComponent<BattleUnitPlayer>();
            // Status is read by view index, so players[i] and objPlayers[i] refer to the same view
            // slot.
            BattleMemberStatus mem = party.GetStatusFromView(i);
            asyncList[i] = players[i].LoadWithGameSettingAsync(mem.idChara, mem.ConvertEquipSet(), false, CharaVoiceController.LoadType.Battle);
        }

        for (int loop = 0; loop < asyncList.Length; loop++)
        {
            // All loads were started above, so waiting on them one after another lets them
            // progress together. The coroutine moves on only once each has reached Finish.
            yield return new WaitWhile(() => asyncList[loop].state != QmaAvatarUnit.AsyncState.Finish);
        }

        m_bMultiMode = bMultiMode;
        if (bMultiMode)
        {
            for(int i = 0; i < m_PlayerName.Length; i++)
            {
                // Name plates are indexed by view slot, matching the index passed to
                // GetStatusFromView.
                Text text = m_PlayerName[i].GetComponentInChildren<Text>();
                if(text != null)
                {
                    Utils.SetTextSanitizingRitchText(text, m_Party.GetStatusFromView(i).name);
                }
            }
        }
        else
        {
            for(int i = 0; i < m_PlayerName.Length; i++)
            {
                m_PlayerName[i].SetActive(false);
            }
        }
        yield return null;
    }

    public BattleUnitPlayer GetBattlePlayerFromViewIndex(int idxView)
    {
        if (players == null)
        {
            return null;
        }
        // There is no bounds check, so idxView must lie within the objPlayers length.
        return players[idxView];
    }
    public BattleUnitPlayer GetBattlePlayerFromOriginIndex(int idxOrigin)
    {
        if (players == null)
        {
            return null;
        }
        // The origin index is the party's own order. It is translated to the view slot that
        // players is stored by.
        return players[m_Party.ConvertIndexOriginToView(idxOrigin)];
    }

    public void WalkScene()
    {
        stageBg.SetScroll(true);
        // Walks origin indexes 0 to 3, so all four party slots need a loaded unit.
        for (int i = 0; i < 4; i++)
        {
            var player = GetBattlePlayerFromOriginIndex(i);
            player.AnimWalk();
        }
    }
    public void RunScene()
    {
        stageBg.SetScroll(true);
        for (int i = 0; i < 4; i++)
        {
            GetBattlePlayerFromOriginIndex(i).AnimRun();
        }
    }
    public void NeutralScene()
    {
        stageBg.SetScroll(false);
        for (int i = 0; i < 4; i++)
        {
            var player = GetBattlePlayerFromOriginIndex(i);
            player.AnimNeutral();
        }
    }

    /// <summary>
    /// Triggers motionFunc on all four units after startDelay. It then yields on each unit's
    /// WaitForEnd(motionName) in turn, so it resumes only after every unit has reported the end,
    /// and finally holds for exitDelay.
    /// </summary>
    private IEnumerator ExecutePlayersMotion(Action<BattleUnitPlayer> motionFunc, string motionName, float startDelay, float exitDelay)
    {
        yield return new WaitForSeconds(startDelay);
        for (int i = 0; i < 4; i++)
        {
            motionFunc(GetBattlePlayerFromOriginIndex(i));
        }
        yield return new WaitForEndOfFrame();
        for (int loop = 0; loop < 4; loop++)
        {
            BattleUnitPlayer unit = GetBattlePlayerFromOriginIndex(loop);
            yield return unit.WaitForEnd(motionName);
        }
        yield return new WaitForSeconds(exitDelay);
    }

    public IEnumerator PlayerPleasure(float startDelay = 0, float exitDelay = 0)
    {
        yield return ExecutePlayersMotion((unit) => { unit.AnimPleasure(); }, "pleasure", startDelay, exitDelay);
    }
    public IEnumerator PlayerWrong(float startDelay = 0, float exitDelay = 0)
    {
        yield return ExecutePlayersMotion((unit) => { unit.AnimWrong(); }, "wrong", startDelay, exitDelay);
    }
    /// <summary>
    /// Unlike Pleasure and Wrong, this does not wait for the motion to end. It only holds for
    /// exitDelay, which defaults to one second.
    /// </summary>
    public IEnumerator PlayerThink(float startDelay = 0, float exitDelay = 1)
    {
        yield return new WaitForSeconds(startDelay);
        for (int i = 0; i < 4; i++)
        {
            GetBattlePlayerFromOriginIndex(i).AnimThink();
        }
        yield return new WaitForSeconds(exitDelay);
    }
    public IEnumerator PlayerNeutral(float startDelay = 0, float exitDelay = 0)
    {
        yield return new WaitForSeconds(startDelay);
        for (int i = 0; i < 4; i++)
        {
            GetBattlePlayerFromOriginIndex(i).AnimNeutral();
        }
        yield return new WaitForSeconds(exitDelay);
    }
    public void PlayerSurprised()
    {
        for (int i = 0; i < 4; i++)
        {
            CreateBalloon(i);
        }
    }

    public delegate void RunEndCallback();

    /// <summary>
    /// Moves trans in a straight line toward posTarget at speedPerSec world units per second, one
    /// step per frame. The facing is computed once from the horizontal direction with y dropped, so
    /// the unit turns around the vertical axis only.
    /// </summary>
    public IEnumerator RunGlobal(Transform trans, Vector3 posTarget, float speedPerSec, bool isEnableQuaternion = true, RunEndCallback cb = null)
    {
        var dirInit = posTarget - trans.position;
        dirInit.y = 0;
        var qua = Quaternion.LookRotation(dirInit, Vector3.up);
        if (isEnableQuaternion)
        {
            trans.rotation= qua;
        }
        while (true)
        {
            Vector3 dir = posTarget - trans.position;
            var speed = speedPerSec * Time.deltaTime;
            // Snaps to the target once the remaining gap is shorter than one frame's step, which
            // prevents overshoot. Squares are compared to avoid a square root. Example: at 3 units
            // per second and deltaTime 0.02 the step is 0.06, so any gap under 0.06 ends the run
            // and calls cb.
            if (dir.sqrMagnitude < speed * speed)
            {
                trans.position = posTarget;
                if (cb != null)
                {
                    cb();
                }
                break;
            }
            dir.Normalize();
            dir *= speed;
            trans.position += dir;
            yield return new WaitForEndOfFrame();
        }
    }

    private void LateUpdate()
    {
        if(m_bMultiMode == false)
        {
            return ;
        }
        for(int i = 0; i < m_PlayerName.Length; i++)
        {
            // Each name plate follows the objPlayers entry at the same index, offset in world
            // space, every frame.
            Vector3 pos = objPlayers[i].transform.position + m_vPlayerNameOffset;
            m_PlayerName[i].transform.position = pos;
        }
    }

    public void DamageFlyTextToPlayer(uint damage, uint block, bool guts)
    {
        gameEffectManager.ShowDamageFlyTextToPlayer(objPlayersDamage.transform, damage, block, guts);
    }
    public void DamageFlyTextToPlayer(uint damage)
    {
        DamageFlyTextToPlayer(damage, 0, false);
    }
    public void RecoveryFlyText(uint recovery, uint skillBonus)
    {
		// Zero recovery shows nothing: no fly text and no per-player effect.
		if (recovery == 0)
		{
			return;
		}
        gameEffectManager.ShowRecoveryFlyText(objPlayersDamage.transform, recovery, skillBonus);
        // キャラ演出
        for (int i = 0; i < 4; i++)
        {
            // Indexes players directly by 0 to 3, with no origin-to-view conversion.
            GameEffectManager.CreateRecoveryEffect(players[i].avatar.transform);
        }
    }
    public IEnumerator CoRecoveryFlyText(uint recovery, uint skillBonus)
    {
        RecoveryFlyText(recovery, skillBonus);
        // Adds a fixed one-second hold after showing the text, so callers can yield on it.
        yield return new WaitForSeconds(1.0f);
    }
	
	public void EmitStatusUpEffect()
	{
        for (int i = 0; i < 4; i++)
        {
            GameEffectManager.CreateStatusUpEffect(players[i].avatar.transform);
        }
	}

	private void CreateBalloon(int idx)
	{
		var unit = GetBattlePlayerFromOriginIndex(idx);
		var obj = Instantiate<GameObject>(m_objBalloon);
		// The balloon is parented to the unit at its local origin so it moves with the unit. It is
		// then handed to Utils.StartAnimWithDestroy with the "fukidasi_bikkuri" animation.
		obj.transform.SetParent(unit.transform);
		obj.transform.localPosition = Vector3.zero;
		StartCoroutine(Utils.StartAnimWithDestroy(obj, string.Empty, "fukidasi_bikkuri"));
	}

    /// <summary>
    /// Thin pass-throughs to the party's index mapping. They work only after LoadPlayers has set
    /// m_Party.
    /// </summary>
    public int ConvertIndexOriginToView(int idxOrigin)
    {
        return m_Party.ConvertIndexOriginToView(idxOrigin);
    }
    public int ConvertIndexViewToOrigin(int idxView)
    {
        return m_Party.ConvertIndexViewToOrigin(idxView);
    }
}
