/*
 * Builds a set of NumberWithIcon copies cloned from a template under _uiAttach. Each copy is
 * stored under a caller-chosen key for Find and destroyed by Clear. AddInfo returns this, so calls
 * can be chained. A key that is already present makes Dictionary.Add throw.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NumberWithIconを複数のせるUI
/// </summary>
public class PageAllWindow : MonoBehaviour
{
	[SerializeField] private RectTransform _uiAttach = default;

	[SerializeField] private NumberWithIcon _numWithIcon = default;

	private List<NumberWithIcon> _numWithIconList = new List<NumberWithIcon>();

	private Dictionary<object, GameObject> _dict = new Dictionary<object, GameObject>();
	private Dictionary<object, NumberWithIcon> _numWithIconContainer = new Dictionary<object, NumberWithIcon>();

	public PageAllWindow AddInfo(object key, string spritePath, uint num)
	{
		var numWithIcon = Instantiate(_numWithIcon, _uiAttach);
		// The clone is activated explicitly, so the template can stay inactive in the prefab.
		numWithIcon.gameObject.SetActive(true);

		numWithIcon.SetParameter(spritePath, num);

		_numWithIconContainer.Add(key, numWithIcon);

		return this;
	}

	public PageAllWindow AddInfo(object key, Sprite sprite, uint num)
	{
		var numWithIcon = Instantiate(_numWithIcon, _uiAttach);
		numWithIcon.gameObject.SetActive(true);

		numWithIcon.SetParameter(sprite, num);

		_numWithIconContainer.Add(key, numWithIcon);

		return this;
	}

	public void Clear()
	{
		foreach (var iter in _numWithIconContainer)
		{
			Destroy(iter.Value.gameObject);
		}

		// After destroying every clone, the map is emptied so the same keys can be added again.
		_numWithIconContainer.Clear();
	}

	public NumberWithIcon Find(object key)
	{
		// An unknown key returns null.
		if (_numWithIconContainer.ContainsKey(key)) return _numWithIconContainer[key];
		return null;
	}
}
