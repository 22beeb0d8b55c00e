/*
 * Character list scene. Start reads the optional chara and moveScene arguments, builds the
 * possession list with that character preselected, then wipes the screen open. A tap either
 * returns the chosen character through sceneReturn and exits, or opens the chosen sub-screen for
 * that character. When the sub-screen closes, every thumbnail is refreshed. m_tapGuard blocks
 * further taps from the first accepted tap until the sub-screen returns.
 */
using System.Collections;
using Thumbnail;
using UnityEngine;

/// <summary>
/// キャラ一覧シーン
/// moveScene があれば選んだキャラでその画面を開き、無ければ選んだキャラを sceneReturn で返して終了する
/// </summary>
public class CharaList : MyPageSceneBase
{
	public enum MoveScene
	{
		CharaEquip,
		FragmentsStory,
		CharaProfile,
	}

	[SerializeField]
	private RectTransform m_listRoot = null;

	private CharacterList m_charaList = null;
	private bool m_hasMoveScene = false;
	private MoveScene m_moveScene = MoveScene.CharaEquip;
	private bool m_tapGuard = false;

	protected override IEnumerator Start()
	{
		// Default result, so leaving without a tap reports no character.
		userData.sceneReturn = QmaEnums.CharaId.Invalid;

		QmaEnums.CharaId charaId = QmaEnums.CharaId.Invalid;
		Hashtable sceneArg = userData.sceneArg as Hashtable;
		if (sceneArg != null)
		{
			if (sceneArg.ContainsKey("chara")) { charaId = (QmaEnums.CharaId)sceneArg["chara"]; }
			m_hasMoveScene = sceneArg.ContainsKey("moveScene");
			if (m_hasMoveScene) { m_moveScene = (MoveScene)sceneArg["moveScene"]; }
		}
		if (m_hasMoveScene)
		{
			// When a destination screen is set, leaving first wipes the screen to black.
			CoPreExitUserProcess = CoWipeIn();
		}

		m_charaList = gameObject.AddComponent<CharacterList>();
		m_charaList.Initialize(m_listRoot);
		m_charaList.GeneratePossessionsListForPartyEdit();
		m_charaList.SetSelectedByMatchFunc(true, (ThumbnailBase _thumbnail) => ((CharacterThumbnail)_thumbnail).charaId == charaId);
		m_charaList.onTap.AddListener(OnTapChara);
		m_charaList.SetEnableButtonSe(true);

		yield return base.Start();

		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();
	}

	private void OnTapChara(ThumbnailBase _thumbnail)
	{
		CharacterThumbnail thumbnail = _thumbnail as CharacterThumbnail;
		// Taps are ignored while a move is pending, and on thumbnails without a valid owned
		// character.
		if (m_tapGuard || thumbnail.instanceData == null || thumbnail.instanceData.CharaId == QmaEnums.CharaId.Invalid)
		{
			return;
		}
		m_tapGuard = true;

		if (!m_hasMoveScene)
		{
			userData.sceneReturn = thumbnail.charaId;
			Exit();
			return;
		}

		Hashtable arg = new Hashtable();
		arg["chara"] = thumbnail.charaId;
		string sceneName = "CharaDetail";
		// CharaProfile has no case here, so it opens CharaDetail. CharaEquip also passes whether
		// the character sits in a deck, meaning a deck position above 0.
		switch (m_moveScene)
		{
			case MoveScene.CharaEquip:
				sceneName = "CharaEquip";
				arg["party"] = thumbnail.instanceData.DeckPosition > 0;
				break;
			case MoveScene.FragmentsStory:
				sceneName = "FragmentsStory";
				break;
		}
		StartCoroutine(CoMoveScene(sceneName, arg));
	}

	private IEnumerator CoMoveScene(string _sceneName, Hashtable _arg)
	{
		yield return CoWipeIn();
		AddSubScene(_sceneName, _arg, (UserData _userData) =>
		{
			// Reloads every thumbnail because the sub-screen may have changed the characters, then
			// reopens the screen and allows taps again.
			m_charaList.ProcessAllThumbnails((ThumbnailBase _thumb) => { _thumb.ReloadDataFromCurrentId(); });
			ScreenInfo.WipeOut();
			m_tapGuard = false;
		});
	}

	private IEnumerator CoWipeIn()
	{
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
	}
}
