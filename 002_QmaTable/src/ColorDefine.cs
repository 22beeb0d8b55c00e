/*
 * Holds the color palette that Get reads from: either the preset from Resources or the palette in
 * the table bundle.
 */
using UnityEngine;

/// <summary>
/// 色定義。起動直後はプリセット、テーブル読み込み後はバンドルのパレットを使う
/// </summary>
public static class ColorDefine
{
	private const string PresetPath = "ColorPalette";
	private const string TablePath = "Assets/Bundle/Table/ColorPalette.asset";

	private static ColorPalette palette = null;

	public static void LoadPreset()
	{
		palette = Resources.Load<ColorPalette>(PresetPath);
	}

	public static void Load()
	{
		ColorPalette table = AssetBundleManager.CreateResource<ColorPalette>("table", TablePath);
		// A failed bundle load keeps whatever palette was set before.
		if (table != null)
		{
			palette = table;
		}
	}

	public static void UnLoad()
	{
		palette = null;
	}

	/// <summary>
	/// パレットが無いとき、未登録のキーと同じく白を返す
	/// </summary>
	public static Color Get(string _key)
	{
		if (palette == null)
		{
			return Color.white;
		}
		return palette.Get(_key);
	}
}
