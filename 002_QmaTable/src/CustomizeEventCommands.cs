/*
 * Runs battle event script commands for a customize event by forwarding each one to the
 * BattleCustomizeEvent given to the constructor. Most overrides also call their base
 * implementation, some before their own work and some after it. Commands that find a prop by name
 * through propsAccessor stop quietly when it returns null, which also skips the base call wherever
 * that call comes later. Commands whose work is an IEnumerator from the event do not run it here
 * but pass it to scriptEngine.Player.SetWaitOuterFunc, so the script player receives each timed
 * effect, quiz, battle and fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QScript;
using QScript.Function;
using QScript.Function.Battle;
using System.Text;
using UnityEngine.SceneManagement;

/// <summary>
/// カスタマイズイベント専用QScriptのコマンドセット
/// </summary>
public class CustomizeEventCommands : BattleEventCommandsBase
{
    /// <summary>
    /// Set only by the constructor. The commands that need it read it through customizeEvent with
    /// no null check.
    /// </summary>
    BattleCustomizeEvent _customizeEvent;

    public CustomizeEventCommands(BattleCustomizeEvent ce)
    {
        _customizeEvent = ce;
    }

    /// <summary>
    /// イベントのメインスクリプト
    /// </summary>
    public BattleCustomizeEvent customizeEvent { get { return _customizeEvent; } }

    public override float Random(float min, float max)
    {
        base.Random(min, max);
        // Unity's float Random.Range gives a value from min to max, and the int cast truncates it
        // toward zero. For Random(1, 5), a draw of 3.7 comes back as 3. The value the base call
        // returns is discarded.
        return (int)UnityEngine.Random.Range(min, max);
    }

    public override void Walk()
    {
        base.Walk();
        customizeEvent.WalkScene();
    }

    public override void Neutral()
    {
        base.Neutral();
        customizeEvent.NeutralScene();
    }

    public override void Wait(float time)
    {
        // The base call runs first. The event's CoWaitTime enumerator for the same time is then
        // handed to the script player instead of being waited on here.
        base.Wait(time);

        //WaitQScriptのセット
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(customizeEvent.CoWaitTime(time));
    }

    public override void CreateProp(string relativePath, string name)
    {
        base.CreateProp(relativePath, name);
        customizeEvent.CreateProp(relativePath, name);
    }

    public override void SetPropPosition(string name, string anchorPositionName)
    {
        base.SetPropPosition(name, anchorPositionName);
        customizeEvent.SetPropPosition(name, anchorPositionName);
    }

    public override void SetPropPositionMT(string name, Vector3 position)
    {
        base.SetPropPositionMT(name, position);
        var obj = customizeEvent.propsAccessor(name);
        if (obj == null) return;
        // Sets an absolute world position directly on the transform, while SetPropPosition hands a
        // named anchor to the event.
        obj.transform.position = position;
    }

    public override void SetPropRotation(string name, Vector3 rot)
    {
        base.SetPropRotation(name, rot);
        var obj = customizeEvent.propsAccessor(name);
        if (obj == null) return;
        // Transform.Rotate adds to the current rotation instead of replacing it, so two calls with
        // (0, 90, 0) leave the prop turned 180 degrees.
        obj.transform.Rotate(rot);
    }

    public override void ChangeActive(string name, bool isActive)
    {
        var obj = customizeEvent.propsAccessor(name);
        if (obj == null) return;
        // The base call is reached only when the prop exists, because a missing prop returns
        // above.
        obj.SetActive(isActive);
        base.ChangeActive(name, isActive);
    }

    public override void MoveTo(string name, string anchorPositionName, float speedPerSec, bool isEnableQuaternion)
    {
        var obj = customizeEvent.propsAccessor(name);
        if (obj == null) return;
        // The move coroutine works on the prop's own transform. A missing prop returns before the
        // coroutine is created and before the base call.
        IEnumerator ie = customizeEvent.MoveTo(obj.transform, anchorPositionName, speedPerSec, isEnableQuaternion);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
        base.MoveTo(name, anchorPositionName, speedPerSec, isEnableQuaternion);
    }

    public override void MoveToMT(string name, Vector3 position, float speedPerSec, bool isEnableQuaternion)
    {
        var obj = customizeEvent.propsAccessor(name);
        if (obj == null) return;
        // Same flow as MoveTo, but the event receives a world position in place of an anchor name.
        IEnumerator ie = customizeEvent.MoveToMT(obj.transform, position, speedPerSec, isEnableQuaternion);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
        base.MoveToMT(name, position, speedPerSec, isEnableQuaternion);
    }

    public override void SetAnimationTrigger(string name, string trigger)
    {
        var obj = customizeEvent.propsAccessor(name);
        if (obj == null) return;
        // GetComponent checks only the prop's own GameObject. If that object has no Animator, both
        // the trigger and the base call are skipped.
        var animator = obj.GetComponent<Animator>();
        if (animator == null) return;
        animator.SetTrigger(trigger);
        base.SetAnimationTrigger(name, trigger);
    }

    public override void SetSerifText(params string[] args)
    {
        // Queues every line in argument order before one ShowSerifText enumerator is handed over
        // for all of them. With no arguments nothing is queued, but ShowSerifText is still passed
        // on.
        for (int i = 0; i < args.Length; i++)
        {
            customizeEvent.AddSerifText(args[i]);
        }
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(customizeEvent.ShowSerifText());

        base.SetSerifText(args);
    }

    public override void SetBattleLog(string format, params string[] args)
    {
        StringBuilder str = new StringBuilder(format);
        // Each placeholder "※" followed by an index is replaced by the argument at that index. For
        // example, "※0 took ※1 damage" with ("Hero", "5") becomes "Hero took 5 damage".
        for (int i = 0; i < args.Length; i++)
            str = str.Replace("※" + i, args[i]);
        customizeEvent.SetBattleLog(str.ToString());

        // The base call receives the original format and arguments, not the substituted text.
        base.SetBattleLog(format, args);
    }

    public override void ExecuteNormalQuiz()
    {
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(customizeEvent.ExecuteNormalQuiz());
        base.ExecuteNormalQuiz();
    }

    public override void ExecuteQuizWithDifficulty(string difficulty)
    {
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(customizeEvent.ExecuteQuizWithDifficulty(difficulty));
        base.ExecuteQuizWithDifficulty(difficulty);
    }

    public override void SetCameraMode(string mode)
    {
        customizeEvent.SetCameraMode(mode);
        base.SetCameraMode(mode);
    }

    public override void ExecutePtChoices2(string msg, string choice1, string choice2)
    {
        // The choice prompt's enumerator goes straight to the script player.
        IEnumerator ie = customizeEvent.ExecutePtChoices2(msg, choice1, choice2);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override string GetPrecedingResultChoice()
    {
        // The base return value is discarded. The string the script receives comes from the event.
        base.GetPrecedingResultChoice();
        return customizeEvent.GetPrecedingResultChoice();
    }

    public override string GetPrecedingResultAnswer()
    {
        base.GetPrecedingResultAnswer();
        // As with the choice result, the base value is dropped and the event supplies the answer.
        return customizeEvent.GetProcedingResultAnswer();
    }

    /// <summary>
    /// プレイヤーPTとエネミー群でバトルをする
    /// </summary>
    public override void ExecuteNormalBattleFunction()
    {
        base.ExecuteNormalBattleFunction();
        // The base call runs before the battle enumerator is created and handed to the script
        // player.
        IEnumerator ie = customizeEvent.ExecuteNormalBattle();
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void ExecuteQuizResultEffect()
    {
        base.ExecuteQuizResultEffect();
        customizeEvent.ExecuteQuizResultEffect();
    }

    public override void FallTreasureBox()
    {
        base.FallTreasureBox();
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(customizeEvent.FallTreasureBox());
    }

    public override void ExitEvent()
    {
        base.ExitEvent();
        customizeEvent.ExitEvent();
    }

    public override void PlayPartyMotion(string type)
    {
        base.PlayPartyMotion(type);
        customizeEvent.PlayPartyMotion(type);
    }

    public override void PlaySe(string symbol)
    {
        base.PlaySe(symbol);
        // Plays the sound through the static SoundPlayer instead of going through the event.
        SoundPlayer.PlaySe(symbol);
    }

    public override void Prologue(string relativePath, string name, string srcPosName, string destPosName, float speedPerSec, bool isEnableQuaternion)
    {
        base.Prologue(relativePath, name, srcPosName, destPosName, speedPerSec, isEnableQuaternion);
        // All six arguments reach the event unchanged, and its enumerator becomes the script
        // player's outer wait.
        IEnumerator ie = customizeEvent.Prologue(relativePath, name, srcPosName, destPosName, speedPerSec, isEnableQuaternion);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void ShakeScreen(uint type)
    {
        base.ShakeScreen(type);
        customizeEvent.ShakeScreen(type);
    }

    public override void VanishWithSmokeEffect(string objName)
    {
        base.VanishWithSmokeEffect(objName);
        customizeEvent.VanishWithSmokeEffect(objName);
    }

    public override void FlyTextToPlayer(string message)
    {
        base.FlyTextToPlayer(message);
        IEnumerator ie = customizeEvent.FlyTextLogToPlayer(message);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void FlyTextToEnemy(string message)
    {
        base.FlyTextToEnemy(message);
        IEnumerator ie = customizeEvent.FlyTextLogToEnemy(message);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void FadeOutModel(string objName, float fadeTime)
    {
        base.FadeOutModel(objName, fadeTime);
        IEnumerator ie = customizeEvent.FadeOutModel(objName, fadeTime);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void FadeOutSprite(string objName, float fadeTime)
    {
        base.FadeOutSprite(objName, fadeTime);
        IEnumerator ie = customizeEvent.FadeOutSprite(objName, fadeTime);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void FadeInModel(string objName, float fadeTime)
    {
        base.FadeInModel(objName, fadeTime);
        IEnumerator ie = customizeEvent.FadeInModel(objName, fadeTime);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void FadeInSprite(string objName, float fadeTime)
    {
        base.FadeInSprite(objName, fadeTime);
        IEnumerator ie = customizeEvent.FadeInSprite(objName, fadeTime);
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void AddSpGauge()
    {
        base.AddSpGauge();
        // Each gauge and HP command below follows the same order: base call first, then the
        // event's coroutine goes to the script player.
        IEnumerator ie = customizeEvent.CommandPlayerSpGaugeUp();
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void SubSpGauge()
    {
        base.SubSpGauge();
        IEnumerator ie = customizeEvent.CommandPlayerSpGaugeDown();
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void PlayerHpRecover()
    {
        base.PlayerHpRecover();
        IEnumerator ie = customizeEvent.CommandPlayerHpRecoverDirect();
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }

    public override void PlayerHpDamageSafe()
    {
        base.PlayerHpDamageSafe();
        IEnumerator ie = customizeEvent.CommandPlayerHpDamageSafe();
        customizeEvent.scriptEngine.Player.SetWaitOuterFunc(ie);
    }
}
