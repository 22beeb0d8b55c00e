/*
 * Maps entry names to member names of one enum type, with the type stored as text, and looks up
 * enum values by entry name. After deserialization the type text is resolved into a Type. Find
 * locates an entry by name, checks the requested generic type against the resolved one, then
 * parses the stored member name. Before serialization, entries with an empty name are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// EnumをStringで管理するためのAssetScript
/// </summary>
public class StringToEnumAsset : ScriptableObject, ISerializationCallbackReceiver
{
	// =============================================
	// Inner Class
	// =============================================

	/// <summary>
	/// EnumとStringの組み合わせ
	/// </summary>
	[Serializable]
	public class StringToEnum
	{
		/// <summary>
		/// 参照名
		/// </summary>
		[SerializeField]
		private string name = string.Empty;
		public string Name { get { return name; } }

		/// <summary>
		/// EnumTypeの中身
		/// </summary>
		[SerializeField]
		private string enumValueName = string.Empty;
		public string Value { get { return enumValueName; } }
	}


	// =============================================
	// Accessor
	// =============================================

	/// <summary>
	/// StringToEnum型一覧を見て探してEnum値を返す
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public TypeName Find<TypeName>( string name ) where TypeName : struct
	{
		// 指定した名前のEnum取得
		int index = dataList.FindIndex( delegate ( StringToEnum item )
		{
			return item.Name == name;
		} );
		// An unknown name returns default(TypeName), the enum's zero value, which the caller
		// cannot tell apart from a real entry mapped to that value.
		if ( index < 0 ) {
			return default( TypeName );
		}

		// 指定した型名と保存されている型名が違う場合は無効扱いにする
		var typeName = typeof( TypeName );
		// If the requested type differs from the resolved one, or resolution failed and type is
		// null, default is returned before any parsing. The stored value must name a member of
		// that type, or Enum.Parse throws.
		if ( type != typeName ) {
			return default( TypeName );
		}
		object value = Enum.Parse( type, dataList[index].Value );

		return ( TypeName )value;
	}

	/// <summary>
	/// 指定したNameのStringToEnumが存在しているかどうかを取得
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool Exist( string name )
	{
		// 指定した名前のEnum取得
		return ( 0 <= dataList.FindIndex( delegate ( StringToEnum item )
		{
			// Checks names only, not the type, so Exist can be true while Find still returns
			// default.
			return item.Name == name;
		} ) );
	}



	// =============================================
	// private
	// =============================================
	private Type type = null;

	/// <summary>
	/// Enumの型名(ex:"UnityEngine.KeyCode")
	/// </summary>
	[SerializeField]
	private string enumTypeName = string.Empty;

	/// <summary>
	/// 要素一覧
	/// </summary>
	[SerializeField]
	private List<StringToEnum> dataList = new List<StringToEnum>();


	public void OnBeforeSerialize()
	{
		// 文字がはいっていない要素は削除
		for ( int i = dataList.Count - 1; 0 <= i; --i ) {
			// Walking backward keeps removal from shifting elements that have not been visited
			// yet.
			if ( dataList[i].Name == string.Empty ) {
				dataList.RemoveAt( i );
			}
		}
	}

	public void OnAfterDeserialize()
	{
		// Type.GetType returns null when the text cannot be resolved, and Find then returns
		// default for every name.
		type = Type.GetType( enumTypeName );
	}
}
