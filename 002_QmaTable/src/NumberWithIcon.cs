/*
 * Shows a number between a prefix and a suffix, next to an icon. The setters only mark the text as
 * dirty, and Update rebuilds it on the next frame, so several changes in one frame cost one
 * rebuild. Calling UpdateText applies them at once. With prefix "+", number 30 and suffix "個", the
 * text is "+30個".
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// 数値だけではなく、描画領域にアイコンを
/// 表示することが出来るパーツ
/// </summary>
public class NumberWithIcon : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _numberText = default;  //<! 数値を表示するテキスト 
	[SerializeField] private Image _image = default;                 //<! スプライトを表示するイメージ

	[SerializeField]
	private string _prefixString = default;//<! 接頭語（+など）
	[SerializeField] private string _surfixString = default;//<! 接尾語（個など）

	private uint _number = 0;
	/// <summary>
	/// Dirty flag set by the setters and cleared by UpdateText.
	/// </summary>
	private bool _isUpdate;

	public string surfixString
	{
		set
		{
			_surfixString = value;
			_isUpdate = true;
		}
	}

	public string prefixString
	{
		set
		{
			_prefixString = value;
			_isUpdate = true;
		}
	}

	public virtual uint number
	{
		set
		{
			_number = value;
			_isUpdate = true;
		}
	}

	public bool hideNumber
	{
		set
		{
			// Hides only the text object; the icon stays visible.
			_numberText.gameObject.SetActive(!value);
		}
	}

	private void Update()
	{
		if (_isUpdate)
		{
			UpdateText();
		}
	}

	public void UpdateText()
	{
		_isUpdate = false;
		_numberText.text = new System.Text.StringBuilder().Append(_prefixString).Append(_number.ToString()).Append(_surfixString).ToString();
	}

	public void SetIcon(string spritePath)
	{
		// Loads the sprite from the given path through AbUtil.
		_image.sprite = AbUtil.CreateResourceDefault<Sprite>(spritePath);
	}

	public void SetIcon(Sprite sprite)
	{
		_image.sprite = sprite;
	}

	public virtual void SetParameter(string spritePath, uint num)
	{
		SetIcon(spritePath);
		number = num;
	}

	public virtual void SetParameter(Sprite sprite, uint num)
	{
		SetIcon(sprite);
		number = num;
	}
}
