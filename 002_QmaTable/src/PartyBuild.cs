/*
 * Party-building sub-scene that adds nothing of its own; Start and Update only forward to
 * MyPageSceneBase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PartyBuild : MyPageSceneBase {

	protected override IEnumerator Start()
	{
		yield return base.Start();
	}

	protected override void Update ()
	{
		base.Update();
	}
}
