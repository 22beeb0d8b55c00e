/*
 * A counter widget where plus and minus buttons step an unsigned value shown in a label. Every
 * property setter routes through SetCounter, which stores min and max, clamps the counter with
 * UtilsMath.Clamp, refreshes the label and then the button states; the optional callback runs
 * after each tap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class PlusMinusControler : MonoBehaviour
{
	#region SerializeField

	[SerializeField] private Button _plusButton;

	[SerializeField] private Button _minusButton;

	[SerializeField] private TextMeshProUGUI _numberText;

	#endregion

	#region  Field

	private uint _counter;

	private uint _min;

	/// <summary>
	/// Defaults give a range of 0 to 1 until a caller sets min and max.
	/// </summary>
	private uint _max = 1;

	private OnTappedCallback _callback;

	#endregion

	#region Property

	public delegate void OnTappedCallback();

	public uint counter
	{
		get
		{
			return _counter;
		}
		set
		{
			// Setting any one of counter, min or max re-clamps using the current values of the
			// other two.
			this.SetCounter(value, min, max);
		}
	}

	public uint min
	{
		get
		{
			return _min;
		}
		set
		{
			this.SetCounter(counter, value, max);
		}
	}

	public uint max
	{
		get
		{
			return _max;
		}
		set
		{
			this.SetCounter(counter, min, value);
		}
	}

	public OnTappedCallback callback
	{
		set
		{
			_callback = value;
		}
	}

	#endregion

	#region Unity function

	// Use this for initialization
	private void Start()
	{
		// 0から設定する
		counter = 0;

		_plusButton.onClick.AddListener(() =>
		{
			// The step goes through the counter setter, so the callback sees the already clamped
			// value.
			counter++; 
			if (_callback != null)
			{
				_callback();
			}
		});

		_minusButton.onClick.AddListener(() =>
		{
			counter--; 
			if (_callback != null)
			{
				_callback();
			}
		});

		this.ReflectButtonState();
	}

	#endregion

	#region Method

	private void SetCounter(uint count, uint min, uint max)
	{
		// 変数受け取り
		this._min = min;
		this._max = max;

		// counter設定
		this._counter = UtilsMath.Clamp(count, this._min, _max + 1);

		// NumText設定
		_numberText.text = this._counter.ToString();

		// ボタン押下可否状態検知
		this.ReflectButtonState();
	}

	/// <summary>
	/// Reflects the button state.
	/// </summary>
	private void ReflectButtonState()
	{
		// 値によるボタン押下の可否
		_minusButton.interactable = this.counter > this.min ? true : false;
		// Minus works only above min and plus only below max, e.g. min 0, max 3, counter 3 enables
		// minus and disables plus.
		_plusButton.interactable = this.counter < this.max ? true : false;
	}

	#endregion
}
