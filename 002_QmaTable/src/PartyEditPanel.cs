/*
 * Shows one party slot: the character name, a weapon thumbnail, four fragment slots and an avatar
 * model that loads asynchronously. PartyEdit fills the panel through CreateCharaFragmentsList,
 * CreateWeapon and createAvatar, then calls OnTapCycle to choose what info the thumbnails and the
 * more text show. Only the thumbnails kept in fragmentsThumbnailList and weaponThumbnail are
 * updated by OnTapCycle. ActiveModel shows or hides the avatar by toggling avatarPosition.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Thumbnail;
using static ObjNullChecker;
using GameObjectExtensions;

public class PartyEditPanel : MonoBehaviour
{
	public delegate void OnTapFragments( QmaEnums.CharaId _charaId, int _slotId );


	[NotNull, SerializeField, Header("GameObject")] private Button infoButton;
	[NotNull, SerializeField] private Button faceButton;
	[NotNull, SerializeField] private TextMeshProUGUI charaName;
    [NotNull, SerializeField] private GameObject avatarPosition;
    [NotNull, SerializeField] private GameObject nodeLayout;
    [NotNull, SerializeField] private GameObject weaponRoot;
    [NotNull, SerializeField] private Image spellBookImage;
    [NotNull, SerializeField] private TextMeshProUGUI spellBookName;
    [NotNull, SerializeField] private ElementMoreText moreText;

    /// <summary>
    /// Holds only thumbnails of filled, unlocked fragment slots, so locked and empty slots never
    /// get an info type.
    /// </summary>
    private List<FragmentsThumbnail> fragmentsThumbnailList = new List<FragmentsThumbnail>();
    private WeaponThumbnail weaponThumbnail = null;
    /// <summary>
    /// Root object of the avatar load started most recently; a new createAvatar call destroys it.
    /// </summary>
    private GameObject pendingAvatarRoot = null;
    /// <summary>
    /// Running load-wait coroutine, stopped when a new avatar load starts.
    /// </summary>
    private Coroutine avatarLoadCoroutine = null;
    private readonly string EnterAnimetionTrigger = "enter";
	private int triggerIndex;
    /// <summary>
    /// Applied to the weapon and fragment thumbnails through SetTextScales.
    /// </summary>
    [NotNull, SerializeField] private float textScale = 2;

    public Button InfoButton
    {
        get
        {
            return infoButton;
        }
    }
	public Button FaceButton
	{
		get
		{
			return faceButton;
		}
	}

	public string CharaName
	{
		get{
			return charaName.text;
		}
		set{
			charaName.text = value;
		}
	}
    void Awake()
    {
    }

    /// <summary>
    /// Updates only the thumbnails created by the last CreateWeapon and CreateCharaFragmentsList
    /// calls.
    /// </summary>
    public void OnTapCycle( QmaCharacterInstanceData _charaInstance, PartyEdit.InfoTypePackage _pcakage )
    {
        // かけらの情報更新
        for (int i = 0; i < fragmentsThumbnailList.Count; ++i)
        {
            fragmentsThumbnailList[i].infoType = _pcakage.FragmentsType;
        }

        if(weaponThumbnail != null)
        {
            weaponThumbnail.infoType = _pcakage.WeaponType;
        }

        // Example: the first infoTypeList entry has CharaInfoType None, so the text is hidden; the
        // HP entry has FragmentsType None but CharaInfoType StatusHP, so the text stays visible.
        // SetCharaInfo is called in both cases.
        moreText.Visible = ( _pcakage.CharaInfoType == CharaInfoType.None ) ? false:true;
        moreText.SetCharaInfo( _pcakage.CharaInfoType, _charaInstance );
    }

    public void ActiveModel( bool _active )
    {
        avatarPosition.SetActive(_active);
    }

    public void createAvatar( QmaCharacterInstanceData _characterInstance)
    {
        // Stops an earlier load and destroys its root, so an older model cannot be attached after
        // a newer one.
        if( avatarLoadCoroutine != null )
        {
            StopCoroutine( avatarLoadCoroutine );
            avatarLoadCoroutine = null;
        }
        if( pendingAvatarRoot != null )
        {
            DestroyObject( pendingAvatarRoot );
            pendingAvatarRoot = null;
        }
        // Removes a model that an earlier, finished load had already parented under
        // avatarPosition.
        var node = avatarPosition.FindChild( "AvatarRoot" );
        if(node != null )
        {
            DestroyObject(node);
        }

        // The new root is not parented yet; loadCheck parents it under avatarPosition only when
        // the load has progressed far enough.
        node = new GameObject("AvatarRoot");
        // A new GameObject is created in the active scene, so it is moved into the scene that
        // holds this panel.
        SceneManager.MoveGameObjectToScene( node, gameObject.scene );

        var avatarRoot = node.AddComponent<QmaAvatarGameUnit>();
        var param = avatarRoot.LoadWithGameSettingAsync(_characterInstance.CharaId, _characterInstance.EquipSet, false, CharaVoiceController.LoadType.Menu);
        pendingAvatarRoot = node;
        // pendingAvatarRoot keeps this root even after the load finishes, so the next createAvatar
        // call destroys it.
        avatarLoadCoroutine = StartCoroutine( loadCheck(avatarPosition, node, param ));
    }
    IEnumerator loadCheck( GameObject _avatarPosition, GameObject _avatarRoot, QmaAvatarUnit.AsyncParameter _paramter )
    {
        // Waits one frame at a time while the state is DispOk or lower in the enum, and continues
        // only when it has moved past DispOk.
        while( _paramter.state <= QmaAvatarUnit.AsyncState.DispOk)
        {
            yield return null;
        }

        // Parented with worldPositionStays false so the model takes avatarPosition's local space,
        // and the UI layer is set on it and all of its children.
        _avatarRoot.transform.SetParent(_avatarPosition.transform, false);
        _avatarRoot.SetLayerRecursively("UI");
        _avatarRoot.GetComponent<QmaAvatarGameUnit>().SetAnimationTrigger(EnterAnimetionTrigger);

        // Shows the avatar position once the model is attached.
        ActiveModel(true);
    }

    public void CreateWeapon(QmaCharacterInstanceData _characterInstance)
    {
        // Clears the reference and the old children before building, so OnTapCycle never updates a
        // thumbnail that is being destroyed.
        weaponThumbnail = null;
        for (int i = 0; i < weaponRoot.transform.childCount; i++)
        {
            var item = weaponRoot.transform.GetChild(i);
            DestroyObject(item.gameObject);
            item = null;
        }
        //キャラデータから武器を取得、そこからアイテムデータを取得
        EquipSet mEquipSet = _characterInstance.EquipSet;
        // The weapon is found in the weapon cache by the serial in the character's equip set.
        QmaWeaponInstanceData mCharacterInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(mEquipSet.EquipWeaponSerial);

        var thumbnail = Factory.CreateWeaponThumbnail(weaponRoot.transform);

        thumbnail.SetFromInstance(mCharacterInstanceData, _characterInstance.CharaId);
        // The thumbnail is set up with the character id and the EquipSlot button state, and the
        // panel's text scale is applied.
        thumbnail.buttonState = WeaponThumbnail.ButtonState.EquipSlot;
        thumbnail.SetTextScales(textScale);

        weaponThumbnail = thumbnail;
  }

    /// <summary>
    /// かけらを並べる
    /// </summary>
    public void CreateCharaFragmentsList(QmaCharacterInstanceData _characterInstance)
    {
        // The template is hidden, and every sibling under its parent except the one named
        // "node_layout" is destroyed, which removes the "_Add" copies from the last build.
        nodeLayout.SetActive(false);
        fragmentsThumbnailList.Clear();

        for (int i = 0; i < nodeLayout.transform.parent.childCount; i++)
        {
            var item = nodeLayout.transform.parent.GetChild(i);
            if (item.name == "node_layout")
            {
                continue;
            }
            DestroyObject(item.gameObject);
            item = null;
        }

        FragmentsSet fragmentsSet = _characterInstance.GetFragmentsSet();
        // Serials are listed in slot order 1 to 4, so index i is slot i.
        var FragmentsDatas = new List<ulong> { fragmentsSet.Fragments1Serial, fragmentsSet.Fragments2Serial, fragmentsSet.Fragments3Serial, fragmentsSet.Fragments4Serial };
        // Number of unlocked slots. Example: with 2, slots 0 and 1 show their fragment or an empty
        // slot, and slots 2 and 3 are locked whatever serial they hold.
        int fragmentsSlot = _characterInstance.FragmentsSlot;

        for (int i = 0; i < FragmentsDatas.Count; i++)
        {
            // Each slot gets its own active copy of the template under the same parent, with the
            // thumbnail created inside it.
            var collectionAddObject = Instantiate(nodeLayout, nodeLayout.transform.parent);
            collectionAddObject.transform.name = collectionAddObject.name = nodeLayout.name + "_Add";
            collectionAddObject.SetActive(true);

            int slotId = i;
            var serial = FragmentsDatas[i];
            var fragmentsThumbnail = Factory.CreateFragmentsThumbnail(collectionAddObject.transform);

            if (slotId >= fragmentsSlot)
            {
                fragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.LockedSlot;
            }
            else if (serial <= 0)
            {
                // A serial of 0 means nothing is equipped there; the empty slot takes no input and
                // is not added to fragmentsThumbnailList.
                fragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
                fragmentsThumbnail.SetCollisionEnable(false);
            }
            else
            {
                // Only filled slots are added to the list that OnTapCycle updates.
                var fragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(serial);
                fragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.View;
                fragmentsThumbnail.SetFromInstance(fragmentsData);
                fragmentsThumbnailList.Add(fragmentsThumbnail);
            }

            fragmentsThumbnail.SetRectType( ThumbnailBase.RectType.Square);
            fragmentsThumbnail.SetTextScales(textScale);
            fragmentsThumbnail.thumbnailNameVisible = false;
        }
    }
}
