/*
 * Builds a selection panel with several categories. Each entry in _buttonParents is one category,
 * and its child Buttons are one-of-N choices. Start attaches a relay to every button so that a
 * click reaches OnSelected with its category and position. Start then selects index 0 everywhere
 * and saves that as the baseline. Update enables the decision button only when some category
 * differs from its baseline, unless enableNoChange is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class SelectDialog : MonoBehaviour
{
	[SerializeField] private RectTransform[]			_buttonParents;
	[SerializeField] private Button						_dicisionBtn;
	[SerializeField] private Button						_cancelBtn;
	[SerializeField] private Sprite						_neutralSprite;
	[SerializeField] private Sprite						_selectedSprite;
	
	/// <summary>
	/// Filled only in Start, so calls to SetSelectButtons, Reload, Reset or selectedIndexes made
	/// before Start see no categories.
	/// </summary>
	private List<SelectDialog.CategoryInfo> _categoryInfo = new List<CategoryInfo>();

	private bool _enableNoChange = false;

	private DicisionCallback	_callback;
		
	/// ========================================================================
	public class CategoryInfo {
		public const int InvalidIndex = -1;

		public CategoryInfo(Button[] btn, int idx) {
			_buttons = btn;
			_selectedIndex = idx;
			_prevSelectedIndex = _selectedIndex;
		}

		public Button[] buttons {
			get { return _buttons; }
		}

		public Button[] _buttons;

		public int selectedIndex
		{
			get { return _selectedIndex; }
			set	{ _selectedIndex = value; }
		}

		public int prevSelectedIndex
		{
			get { return _prevSelectedIndex; }
		}

		private int _selectedIndex;
		private int _prevSelectedIndex;

		public void SavePrevIndex() {
			_prevSelectedIndex = _selectedIndex;
		}

		public bool IsChanged() {
			return _prevSelectedIndex != _selectedIndex;
		}
	}

	public delegate void DicisionCallback( int[] selectedIndexes );

	public Button dicisionButton {
		get { return _dicisionBtn; }
	}

	public Button cancelButton {
		get { return _cancelBtn; }
	}

	public bool enableNoChange {
		set { _enableNoChange = value; }
	}

	/// <summary>
	/// Returns a new array on each read, in _buttonParents order, so callers can keep it without
	/// affecting dialog state.
	/// </summary>
	public int[]	selectedIndexes
	{
		get {
			int[]	ret = new int[_categoryInfo.Count];

			for( int i=0; i<_categoryInfo.Count; ++i ) {
				ret[i] = _categoryInfo[i].selectedIndex;
			}

			return ret;
		}
	}

	public DicisionCallback callback {
		set { _callback = value; }
	}

	private void Start() {
		foreach( RectTransform parent in _buttonParents ) {
			Button [] buttons = parent.GetComponentsInChildren<Button>();
			_categoryInfo.Add( new CategoryInfo( buttons, -1 ) );
		}

		for( int i=0; i<_categoryInfo.Count; ++i ) {
			for( int j=0; j<_categoryInfo[i].buttons.Length; ++j ) {
				Button button = _categoryInfo[i].buttons[j];

				// Each button gets its own relay holding its category and position j, which tells
				// the shared OnSelected which choice was clicked.
				var callbacker = button.gameObject.AddComponent<SelectDialogButtonCallbacker>();
				callbacker.SetParam( _categoryInfo[i], j, OnSelected );
				button.onClick.AddListener( callbacker.onClick );
			}
		}

		// The callback sees the choice first. Only then do the indexes become the baseline, which
		// makes Update disable the button again unless enableNoChange is set.
		_dicisionBtn.onClick.AddListener( ()=> {
			if( _callback != null ) {
				_callback( selectedIndexes );
			}

			foreach( CategoryInfo info in _categoryInfo ) {
				info.SavePrevIndex();
			}
		});

		// A zero-filled array selects the first button in every category. SaveCurrentIndexes then
		// makes this the baseline, so the dialog opens with nothing changed.
		SetSelectButtons( new int[_categoryInfo.Count] );

		SaveCurrentIndexes();
	}

	private void Update() {
		if( _enableNoChange ) {
			_dicisionBtn.interactable = true;
		}
		else {
			int	changedCnt = 0;

			foreach( CategoryInfo info in _categoryInfo ) {
				if( info.IsChanged() ) {
					++changedCnt;
				}
			}

			_dicisionBtn.interactable = ( changedCnt != 0 );
		}
	}

	/// <summary>
	/// Shows _selectedSprite only on the button at index. An index outside 0..Length-1, such as -1,
	/// leaves every button neutral.
	/// </summary>
	private void OnSelected( CategoryInfo info, int index ) {
		info.selectedIndex = index;

		for( int j=0; j<info.buttons.Length; ++j ) {
			info.buttons[j].image.sprite = j==index ? _selectedSprite : _neutralSprite;
		}
	}

	/// <summary>
	/// Entry i sets category i, and a shorter array leaves the later categories unchanged. A longer
	/// array indexes past _categoryInfo and throws. Baselines are not updated.
	/// </summary>
	public void SetSelectButtons( int[] selectIndexes )
	{
		for( int i=0; i<selectIndexes.Length; ++i ) {
			_categoryInfo[i].selectedIndex = selectIndexes[i];
		}

		Reload();
	}

	public void Reload() {
		for( int i=0; i<_categoryInfo.Count; ++i ) {
			OnSelected(_categoryInfo[i], _categoryInfo[i].selectedIndex );
		}
	}

	/// <summary>
	/// Routes through OnSelected, so selectedIndex is also restored and IsChanged becomes false for
	/// every category.
	/// </summary>
	public void Reset() {
		for( int i=0; i<_categoryInfo.Count; ++i ) {
			OnSelected(_categoryInfo[i], _categoryInfo[i].prevSelectedIndex );
		}
	}

	public void SaveCurrentIndexes() {
		for( int i=0; i<_categoryInfo.Count; ++i ) {
			_categoryInfo[i].SavePrevIndex();
		}
	}
}

class SelectDialogButtonCallbacker : MonoBehaviour {
	private SelectDialog.CategoryInfo	_info;
	private int							_index;

	private Callback	_callback;

	public delegate void Callback( SelectDialog.CategoryInfo info, int index );

	public int index {
		get { return _index; }
	}

	public void SetParam( SelectDialog.CategoryInfo info, int idx, Callback cb ) {
		_info = info;
		_index = idx;
		_callback = cb;
	}

	public void onClick() {
		if( _callback != null ) {
			_callback( _info, _index );
		}
	}
}
