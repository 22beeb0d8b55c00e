/*
 * Shows one weapon's detail page: a rotating model, rarity icons, a status table and, for an owned
 * weapon, a lock toggle that sends a lock-change request. Start reads the scene arguments, fills
 * the status table, then takes one of two paths: the owned-instance path when the serial id is
 * non-zero (looked up in the weapon cache), or the master-data path using only the weapon id.
 * After that it wipes the screen out and runs the base start. Leaving the page goes through the
 * fade coroutine registered in Awake, which wipes to black before calling Exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class WeaponDetails : MyPageSceneBase
{
	private const string TexturePathFormat = "SceneData/Common/texture/";
	private const string AttributeSpriteFormat = "icon_Attribute_{0}.png";

	[SerializeField]
	private WeaponModelDisplay _weaponDisplay;
	[SerializeField]
	private Toggle _lockToggle;
	[SerializeField]
	private Transform _rarityAttachBase;
	[SerializeField]
	private Image _rarityImage;
	[SerializeField]
	private Canvas _canvas;

    /// <summary>
    /// A serial id of 0 means "no owned instance"; Start, SetWeaponParam and the lock toggle's
    /// visibility all branch on it.
    /// </summary>
    [SerializeField]
    private ulong   _weaponSerialId = 0;

    [SerializeField]
    private uint    _weaponId       = 0;

    [SerializeField] private StatusTable m_statusTable;

    /// <summary>
    /// Write-only, and it widens the uint into the ulong field; a "weaponSerialId" scene argument
    /// read in Start overwrites it.
    /// </summary>
    public uint  weaponSerialId
    {
		set
		{
			_weaponSerialId = value;
		}
	}

	private QmaWeaponInstanceData _weaponData;
	private QmaTableTypes.WeaponDetail _weaponDetail;

	private string _deathblowDescription;
	
	private IEnumerator CoFadeOut()
	{
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
		Exit();
	}

	private void Awake()
	{
		base.Awake();
		// The coroutine object is created here, so the fade only starts when the base class runs
		// it; it ends by calling Exit itself.
		CoPreExitUserProcess = CoFadeOut();
	}

	protected override IEnumerator Start()
	{
		Hashtable sceneArgs = userData.sceneArg as Hashtable;
		if( sceneArgs != null )
		{
			// The serial id is optional but "weaponId" is always read. These casts are unboxing
			// casts, so each value must be stored boxed as exactly ulong or uint. A missing
			// weaponId key or a boxed int throws.
			if( sceneArgs.ContainsKey( "weaponSerialId" ) )
            {
                _weaponSerialId = (ulong)sceneArgs[ "weaponSerialId" ];
            }
            _weaponId = (uint)sceneArgs[ "weaponId" ];
        }

        // The status table is filled before the model and rarity, using the same
        // serial-id-or-weapon-id choice as the branch below.
        SetWeaponParam();
        if( _weaponSerialId != 0 )
        {
			QmaWeaponInstanceData data = ResponseCacheBase<WeaponCache>.Instance.Find( _weaponSerialId );
			SetParameterFromInstanceData( data, _weaponId );
		}
		else
		{
			QmaTableTypes.WeaponDetail detail = Master.WeaponAccessor.Find( _weaponId );
			SetParameterFromDetail( detail );
		}

        _lockToggle.gameObject.SetActive(_weaponSerialId == 0 ? false : true);

        ScreenInfo.WipeOut();

		yield return ScreenInfo.WaitWipe();

		yield return base.Start();
	}

	private void Update()
	{
		// Turns the model 3 degrees about Y every frame, so the spin speed follows the frame rate.
		_weaponDisplay.transform.Rotate( new Vector3( 0, 3, 0 ) );
	}

	public void SetParameterFromInstanceData( QmaWeaponInstanceData weaponData, uint weaponId )
	{
		_weaponData = weaponData;
		_weaponDetail = Master.WeaponAccessor.Find( weaponId );
		_weaponDisplay.SetWeapon( _weaponDetail );

		// The initial lock state is set before the listener is attached, so showing the page sends
		// no request. The ToggleEventEx events are invoked by hand so its visuals match that
		// starting value.
		_lockToggle.isOn = weaponData.Locked;
		ToggleEventEx lockToggleEvent = _lockToggle.gameObject.GetComponent<ToggleEventEx>();
		if( _lockToggle.isOn )
			lockToggleEvent.m_onValueChangedToTrue.Invoke();
		else
			lockToggleEvent.m_onValueChangedToFalse.Invoke();

		// Every toggle change, on or off, starts the same request; the server call carries only
		// the serial id, not isOn.
		_lockToggle.onValueChanged.AddListener(
				//デリゲート化したコルーチンのシグネチャは変わらないため、ラムダ式内で実行
				( bool isOn ) => { StartCoroutine( RequestChangeLock() ); }
			);

		// Draws rarity + 1 icons by cloning the template image and activating each clone, e.g.
		// rarity 2 gives 3 icons. This path reads rarity from the instance's Detail.
		for( int j = 0; j < ( int )_weaponData.Detail.rarity + 1; j++ )
		{
			Image rarity = Instantiate( _rarityImage, _rarityAttachBase );
			rarity.gameObject.SetActive( true );
		}

		SetDeathblowParameter();
    }

	public void SetParameterFromDetail( QmaTableTypes.WeaponDetail detail )
	{
		_weaponDetail = detail;
		_weaponDisplay.SetWeapon( detail );

		for( int j = 0; j < ( int )detail.rarity + 1; j++ )
		{
			Image rarity = Instantiate(_rarityImage, _rarityAttachBase);
			rarity.gameObject.SetActive(true);
		}

		SetDeathblowParameter();
    }

    /// <summary>
    /// Sends the lock change for the cached instance's serial id and waits for the reply; on error
    /// it shows the error dialog and stops.
    /// </summary>
    private IEnumerator RequestChangeLock()
	{
		ResponseCallback response = new ResponseCallback();
		GameRequest.Weapon.ChangeLock( _weaponData.SerialId, response.Callback, _closeFunc: response.CloseCallback );
		yield return response.CoWaitForFinish();

		if (response.isError)
		{
			yield return response.CoErrorDialog();
			yield break;
		}
	}

	private void SetDeathblowParameter()
	{
	}

	public void ShowDeathblowDescription()
	{
    }

    private void SetWeaponParam()
    {
        m_statusTable.Init();
        if(_weaponSerialId != 0)
        {
            m_statusTable.SetWepon(_weaponSerialId);
        }
        else
        {
            m_statusTable.SetWepon(_weaponId);
        }
    }
}
