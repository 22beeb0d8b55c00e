/*
 * Panel for picking a weapon for a character, showing the equipped weapon and the selected one
 * beside a 3D avatar. Init rebuilds the avatar when the character changes and empties both weapon
 * nodes. SetCurrentWeapon and SetSelectedWeapon then fill or hide them, and each change rechecks
 * the decide button, which is enabled only while a weapon is selected. Clicking the disabled
 * decide button shows a prompt popup instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using GameObjectExtensions;

public class WeaponListEquipPanel : MonoBehaviour
{
    //ボタンの決定音
    private const string BUTTON_DECIDE_SE = "SD_YES1";

    [SerializeField, NotNull, Header( "GameObjects" )]
    private WeaponListNode m_nodeEquiped = default;
    [SerializeField, NotNull]
    private WeaponListNode m_nodeSelected = default;
    [SerializeField, NotNull]
    private Transform m_transformAvatar = default;

    [SerializeField, NotNull]
    private ObjectControllEvent m_objectCtrlEvent = default;

    [SerializeField, NotNull]
    private Button m_buttonDecide = default;

    [SerializeField, NotNull]
    private DisabledButtonEvent m_disabledButtonDecide = default;

    //キャラクター
    private QmaAvatarGameUnit m_avatar;

    /// <summary>
    /// 決定ボタンのイベント
    /// </summary>
    public UnityEngine.UI.Button.ButtonClickedEvent OnDecide
    {
        get { return m_buttonDecide.onClick; }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Start()
    {
        // Both nodes only display weapons here, so their own buttons are turned off.
        m_nodeEquiped.ButtonEnable = false;
        m_nodeSelected.ButtonEnable = false;

        m_objectCtrlEvent.TapAction = () => { OnTapAvatar(); };

        // Only the sound is added here; callers add the actual decision listeners to the same
        // event through OnDecide.
        m_buttonDecide.onClick.AddListener(()=> SoundPlayer.PlaySe(BUTTON_DECIDE_SE));

        m_disabledButtonDecide.OnClickDisabled.AddListener( () =>
        {
            // No new popup while any popup is already on screen, so repeated clicks do not stack
            // messages.
            if ( ScreenInfo.CountPopupMessage() > 0 )
            {
                return;
            }

            PopupMessage pm = ScreenInfo.CreatePopupMessage();
            pm.SetMessage("武器を選択して下さい");
        } );
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="charaData"></param>
    public void Init(QmaCharacterInstanceData charaData)
    {
        bool isAvatarCreate = false;
        // The avatar is rebuilt only when there is none yet or the character id differs; otherwise
        // the existing one is kept.
        if (m_avatar == null)
        {
            isAvatarCreate = true;
        }
        else if (m_avatar.idChara != charaData.CharaId)
        {
            isAvatarCreate = true;
        }

        if (isAvatarCreate)
        {
            AvatarCreate(charaData);
        }

        // Both nodes start hidden, which leaves the decide button disabled until a weapon is
        // selected.
        SetCurrentWeapon(null);
        SetSelectedWeapon(null);
        UpdateDisplay();
    }

    /// <summary>
    /// 現在の装備武器を設定
    /// </summary>
    /// <param name="data"></param>
    public void SetCurrentWeapon(QmaWeaponInstanceData data)
    {
        // A weapon id of 0 counts as no equipped weapon and hides the node.
        if (data == null || data.WeaponId == 0)
        {
            m_nodeEquiped.gameObject.SetActive(false);
        }
        else
        {
            m_nodeEquiped.gameObject.SetActive(true);
            m_nodeEquiped.SetData(data);
            m_nodeEquiped.IconLoadStart();
        }

        UpdateDisplay();
    }

    /// <summary>
    /// 選択中の武器を設定
    /// </summary>
    /// <param name="data"></param>
    public void SetSelectedWeapon(QmaWeaponInstanceData data)
    {
        // Only null hides the selected node; there is no id check here, unlike the equipped node.
        if (data == null)
        {
            m_nodeSelected.gameObject.SetActive(false);
        }
        else
        {
            m_nodeSelected.gameObject.SetActive(true);
            m_nodeSelected.SetData(data);
            m_nodeSelected.IconLoadStart();
        }

        UpdateDisplay();
    }

    /// <summary>
    /// 現在選択されている武器の取得
    /// </summary>
    /// <returns></returns>
    public QmaWeaponInstanceData GetSelectedWeapon()
    {
        return m_nodeSelected.InstanceData;
    }

    /// <summary>
    /// キャラクターを生成開始。
    /// </summary>
    /// <param name="charaData"></param>
    private void AvatarCreate(QmaCharacterInstanceData charaData)
    {
        StartCoroutine(CoAvatarCreate(charaData));
    }
    
    private void UpdateDisplay()
    {
        // activeSelf is the node's own flag, so this follows SetSelectedWeapon whatever the
        // parent's visibility.
        m_buttonDecide.interactable = (m_nodeSelected.gameObject.activeSelf);
    }
    
    private void OnTapAvatar()
    {
        // Unity's object-to-bool test, which is also false once the avatar has been destroyed.
        if (!m_avatar)
        {
            return;
        }

        //アニメーション再生
        m_avatar.PlayAnimation("ready");
    }

    /// <summary>
    /// キャラクターの生成。
    /// </summary>
    /// <param name="charaData"></param>
    /// <returns></returns>
    private IEnumerator CoAvatarCreate(QmaCharacterInstanceData charaData)
    {
        // Any earlier avatar is destroyed before the field points to the new one.
        if (m_avatar)
        {
            Destroy(m_avatar.gameObject);
        }

        var go = new GameObject("Avatar");
        m_avatar = go.AddComponent<QmaAvatarGameUnit>();
        // Parenting without keeping world position puts the avatar at the root's local origin; the
        // layer is then copied to every child so the whole model uses the root's layer.
        m_avatar.transform.SetParent(m_transformAvatar, false);
        go.SetLayerRecursively(m_transformAvatar.gameObject.layer);

        m_avatar.PlayAnimation("ready");

        yield return null;
    }
}
