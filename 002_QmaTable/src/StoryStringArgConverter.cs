/*
 * Serializable holder of string-to-enum lookup assets for story data, one per kind of argument:
 * balloon, character animation, effect and effect target, position, dialog, face, mode, popup,
 * stage effect, text size and message window. Each asset is assigned in the inspector and exposed
 * through a read-only property. Nothing here converts values itself or checks that an asset was
 * assigned; a getter returns whatever the field holds.
 */
using UnityEngine;
/// <summary>
/// ストーリー用文字列変換.
/// </summary>
[System.Serializable]
public class StoryStringArgConverter
{
    /// <summary>
    /// Read through baloonType.
    /// </summary>
    [SerializeField]
    /// <summary>吹出の種類.</summary>
    private StringToEnumAsset m_enumDataBaloonType;

    [SerializeField]
    /// <summary>キャラクターのアニメの種類.</summary>
    private StringToEnumAsset m_enumDataCharaAnime;

    /// <summary>
    /// Exposed as charaEffect, without the Kind suffix.
    /// </summary>
    [SerializeField]
    /// <summary>キャラクターの演出の種類.</summary>
    private StringToEnumAsset m_enumDataCharaEffectKind;

    [SerializeField]
    /// <summary>キャラクターの演出対象の種類.</summary>
    private StringToEnumAsset m_enumDataCharaEffectTarget;

    [SerializeField]
    /// <summary>キャラクターの位置の種類.</summary>
    private StringToEnumAsset m_enumDataCharaPos;

    [SerializeField]
    /// <summary>ダイアログの種別の種類.</summary>
    private StringToEnumAsset m_enumDataDialogKind;

    /// <summary>
    /// Exposed as facePattern.
    /// </summary>
    [SerializeField]
    /// <summary>顔パターンの種類.</summary>
    private StringToEnumAsset m_enumDataFacePatternKind;

    /// <summary>
    /// Exposed as mode.
    /// </summary>
    [SerializeField]
    /// <summary>モードの種類.</summary>
    private StringToEnumAsset m_enumDataModeKind;

    [SerializeField]
    /// <summary>ポップアップの位置の種類.</summary>
    private StringToEnumAsset m_enumDataPopupPos;

    /// <summary>
    /// Exposed as effectKind, without the Stage part of the field name.
    /// </summary>
    [SerializeField]
    /// <summary>演出の種類.</summary>
    private StringToEnumAsset m_enumDataStageEffectKind;

    [SerializeField]
    /// <summary>テキストのサイズの種類.</summary>
    private StringToEnumAsset m_enumDataTextSize;

    [SerializeField]
    /// <summary>メッセージウィンドウ位置の種類.</summary>
    private StringToEnumAsset m_enumDataMessageWindowPos;

    /// <summary>吹出の種類.</summary>
    public StringToEnumAsset baloonType { get { return m_enumDataBaloonType; } }

    /// <summary>キャラクターのアニメの種類.</summary>
    public StringToEnumAsset charaAnime { get { return m_enumDataCharaAnime; } }

    /// <summary>キャラクターの演出の種類.</summary>
    public StringToEnumAsset charaEffect { get { return m_enumDataCharaEffectKind; } }

    /// <summary>キャラクターの演出対象の種類.</summary>
    public StringToEnumAsset charaEffectTarget { get { return m_enumDataCharaEffectTarget; } }

    /// <summary>キャラクターの位置の種類.</summary>
    public StringToEnumAsset charaPos { get { return m_enumDataCharaPos; } }

    /// <summary>ダイアログの種別の種類.</summary>
    public StringToEnumAsset dialogKind { get { return m_enumDataDialogKind; } }

    /// <summary>顔パターンの種類.</summary>
    public StringToEnumAsset facePattern { get { return m_enumDataFacePatternKind; } }

    /// <summary>モードの種類.</summary>
    public StringToEnumAsset mode { get { return m_enumDataModeKind; } }

    /// <summary>ポップアップの位置の種類.</summary>
    public StringToEnumAsset popupPos { get { return m_enumDataPopupPos; } }

    /// <summary>演出の種類.</summary>
    public StringToEnumAsset effectKind { get { return m_enumDataStageEffectKind; } }

    /// <summary>テキストのサイズの種類.</summary>
    public StringToEnumAsset textSize { get { return m_enumDataTextSize; } }

    /// <summary>メッセージウィンドウ位置の種類.</summary>
    public StringToEnumAsset messageWindowPos { get { return m_enumDataMessageWindowPos; } }
}
