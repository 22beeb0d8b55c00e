using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Story
{
	/// <summary>The Story scene holds its word tables and message parts as its scene file does.</summary>
	public abstract class StoryTest : JobTest
	{
		/// <summary>The ADV words the Story scene's argument converter holds (scene data).</summary>
		static readonly (string field, Type type, string[] pairs)[] Words =
		{
			("m_enumDataBaloonType", typeof(QScript.Function.ADV.BaloonType), new[] { "通常", "NormalLeft", "中央", "NormalCenter", "思考", "ThinkLeft", "叫び", "ShoutLeft" }),
			("m_enumDataCharaPos", typeof(QScript.Function.ADV.CharaPos), new[] { "左", "Left", "右", "Right", "中央", "Center" }),
			("m_enumDataFacePatternKind", typeof(QScript.Function.ADV.FacePattern), new[] { "通常", "Normal", "笑顔", "Happy", "怒", "Angry" }),
			("m_enumDataCharaAnime", typeof(QScript.Function.ADV.CharaAnime), new[] { "なし", "None", "スライドイン", "SlideIn", "ホップ", "Hop" }),
			("m_enumDataTextSize", typeof(QScript.Function.ADV.TextSize), new[] { "小", "Small", "中", "Normal", "大", "Large" }),
			("m_enumDataModeKind", typeof(QScript.Function.ADV.DispMode), new[] { "立絵", "Stand", "イラスト", "Illust" }),
			("m_enumDataStageEffectKind", typeof(QScript.Function.ADV.Effect), new[] { "ブラック", "BlackIn", "ブラック解除", "BlackOut", "小", "Shake" }),
			("m_enumDataCharaEffectKind", typeof(QScript.Function.ADV.CharaEffect), new[] { "喜び", "Plesure", "汗", "Sweat" }),
			("m_enumDataCharaEffectTarget", typeof(QScript.Function.ADV.CharaEffectTarget), new[] { "頭上", "HeadOver", "頭", "Head" }),
			("m_enumDataDialogKind", typeof(QScript.Function.ADV.DialogKind), new[] { "画像", "ImageAndOk" }),
			("m_enumDataPopupPos", typeof(QScript.Function.ADV.PopupPos), new[] { "中央", "Center", "左上", "UpLeft" }),
			("m_enumDataMessageWindowPos", typeof(QScript.Function.ADV.MessageWindowPos), new[] { "上", "Up", "中央", "Center", "下", "Bottom" }),
		};

		protected StoryTest() { SceneContent("Story", Content); }

		/// <summary>What the Story scene file holds besides its root component: the argument converter's word tables.</summary>
		internal static void Content(GameObject root)
		{
			var story = root.GetComponent<global::Story>();
			var box = Get<StoryMessageBox>(story, "m_messageBox");
			var text = Get<Text>(box, "m_message");
			Set(box, "m_textEffect", text.gameObject.AddComponent<TextEffect>());
			var name = new GameObject("nameText");
			name.transform.SetParent(box.transform, false);
			name.AddComponent<TMPro.TextMeshProUGUI>();
			text.gameObject.SetActive(true);
			box.gameObject.SetActive(true);
			var log = Get<StoryBackLog>(story, "m_backLog");
			log.m_backLogNodeSrc.AddComponent<StoryBackLogNode>();
			log.gameObject.SetActive(true);
			var conv = Get<StoryStringArgConverter>(story, "m_stringArgConverter");
			foreach (var (field, type, pairs) in Words)
			{
				var asset = ScriptableObject.CreateInstance<StringToEnumAsset>();
				var list = string.Join(",", Enumerable.Range(0, pairs.Length / 2).Select(i => "{\"name\":\"" + pairs[2 * i] + "\",\"enumValueName\":\"" + pairs[2 * i + 1] + "\"}"));
				JsonUtility.FromJsonOverwrite("{\"enumTypeName\":\"" + type.FullName + ", Assembly-CSharp\",\"dataList\":[" + list + "]}", asset);
				asset.OnAfterDeserialize();
				Set(conv, field, asset);
			}
		}
	}
}
