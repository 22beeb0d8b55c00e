/*
 * Displays a single login bonus day. Assigning item builds a reward thumbnail under _iconParent.
 * Setting complate shows the stamp with a random offset and tilt, hideDate hides the date, and
 * PlayGetEffect turns on the stamp and effect that Start hides.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Thumbnail;

public class LoginBonusNode : MonoBehaviour
{
	[SerializeField]
	private GameObject _stampParent;
	[SerializeField]
	private GameObject _stamp;
	[SerializeField]
	private GameObject _effect;
	[SerializeField]
	private GameObject _date;
	[SerializeField]
	private RectTransform _iconParent;

	public QmaTableTypes.LoginBonusRewardDetail item { set { SetItem( value ); } }
	public bool complate
	{
		set
		{
			// Rotate adds to the parent's current rotation, so each time true is set, the tilt
			// stacks on top of the previous one.
			_stampParent.SetActive( value );

			if ( value )
			{
				//-10~10の間でランダムに座標をずらす
				float posX = UnityEngine.Random.Range( -10f, 10f );
				float posY = UnityEngine.Random.Range( 10f, 10f );

				Vector3 pos = _stamp.transform.localPosition;
				pos.x = posX;
				pos.y = posY;
				_stamp.transform.localPosition = pos;

				//-31~0度の間でランダムに回転する
				float rotZ = UnityEngine.Random.Range( -31f, 0f );
				_stampParent.transform.Rotate( new Vector3( 0, 0, rotZ ) );
			}
		}
	}

	public bool hideDate
	{
		set
		{
			_date.SetActive( !value );
		}
	}

	// Use this for initialization
	void Start()
	{
		_stampParent.SetActive( false );
		_effect.SetActive( false );
	}

	void SetItem( QmaTableTypes.LoginBonusRewardDetail info )
	{
		// The thumbnail is built from the row's category type, category ID and count.
		Thumbnail.Factory.CreateRewardThumbnail
			( _iconParent, info.category_type, info.category_id, 0, info.num, false, true, null );
	}

	public void PlayGetEffect()
	{
		_stampParent.SetActive( true );
		_effect.SetActive( true );
	}
}
