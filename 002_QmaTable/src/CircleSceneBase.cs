using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// サークル関連のシーンベースクラス
/// </summary>
public class CircleSceneBase : MyPageSceneBase
{

}
