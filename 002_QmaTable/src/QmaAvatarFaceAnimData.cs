/*
 * Holds face animation data for one clip as either a reference name pointing at another asset or a
 * list of (frame, texture name) keyframes. Parse fills it from text, replacing any earlier
 * contents. GetFaceKeyFrame looks up the keyframe for a frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu]
public class QmaAvatarFaceAnimData : ScriptableObject
{
	[System.Serializable]
	public struct FACEKEYFRAME
	{
		public Int32 frame;
		public String name;

		public FACEKEYFRAME( Int32 _frame, String _name )
		{
			frame = _frame;
			name = _name;
		}

	    public override bool Equals(object obj)
    	{
			if( obj == null || this.GetType() != obj.GetType() )
			{
				return false;
			}

			FACEKEYFRAME p = (FACEKEYFRAME)obj;
			if( this.frame != p.frame )
			{
				return false;
			}
			// CompareTo throws if this name is null.
			if( this.name.CompareTo( p.name ) != 0 )
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	[SerializeField]
	private string reference;
	[SerializeField]
	private List<FACEKEYFRAME> listFaceInfo = new List<FACEKEYFRAME>();

	/// <summary>
	/// Valid means the asset either refers to another asset or has at least one keyframe.
	/// GetFaceKeyFrame needs the keyframe list to be non-empty.
	/// </summary>
	public bool isValid{ get {
		if( this.isReference == true ){ return true; }
		if( this.listFaceInfo.Count != 0 ){ return true; }
		return false;
	} }
	public bool isReference{ get {
		return this.reference != string.Empty;
	} }
	public string referenceName{ get {
		return this.reference;
	} }
	/// <summary>
	/// Binary search that assumes frames are sorted ascending. It returns the keyframe at or before
	/// the frame, clamped to the first and last entries. Example: frames 0,10,20 and frame 15 gives
	/// mid=1, then begin=1, then the loop stops and returns frame 10.
	/// </summary>
	public FACEKEYFRAME GetFaceKeyFrame( int frame ){
		if( this.isReference == true )
		{
			throw new System.InvalidOperationException();
		}
        var begin = 0;
        var end = this.listFaceInfo.Count - 1;
        if (frame <= this.listFaceInfo[0].frame) {
            return this.listFaceInfo[0];
        }
        if (frame >= this.listFaceInfo[end].frame) {
            return this.listFaceInfo[end];
        }

        int mid;
        while (true) {
            mid = begin + (end - begin) / 2;
            if (mid == begin) {
                break;
            }
            if (frame == this.listFaceInfo[mid].frame) {
                return this.listFaceInfo[mid];
            } else if (frame < this.listFaceInfo[mid].frame) {
                end = mid;
            } else {
                begin = mid;
            }
        }
        return this.listFaceInfo[mid];
	}
	public void Parse( string text ){
		this.reference = string.Empty;
		this.listFaceInfo = new List<FACEKEYFRAME>();
		string[] row = text.Split('\n');
		for( int i = 0; i < row.Length; ++i )
		{
			// Removes a trailing carriage return so text with CRLF line endings splits cleanly.
			int cr = row[ i ].LastIndexOf( '\r' );
			if( cr >= 0 )
			{
				row[ i ] = row[ i ].Remove( cr );
			}
			if( row[ i ].StartsWith( "#" ) == true )
			{
				continue;
			}
			string[] s = row[ i ].Split(',');
			// A one-field line that is empty or starts with '0' or '1' is ignored. Any other
			// one-field line becomes the reference and ends parsing, so keyframes read before it
			// stay in the list.
			if( s.Length == 1 )
			{
				// 文字列が空.
				if( s[ 0 ].Length == 0 )
				{
				}
				// 数字の時.
				else if( s[ 0 ][ 0 ].CompareTo( '0' ) == 0 || s[ 0 ][ 0 ].CompareTo( '1' ) == 0 )
				{
				}
				// 文字の時.
				else
				{
			        this.reference = s[ 0 ];
					break;
				}
			}
			else
			{
				// Strips everything from the last '.', so "smile.png" becomes "smile", matching
				// texture asset names.
				int org_texname =  s[ 1 ].LastIndexOf( '.' );
				string texname;
				if( org_texname >= 0 )
				{
					texname = s[ 1 ].Substring( 0, org_texname );
				}
				else
				{
					texname = s[ 1 ];
				}
			    // int.Parse throws FormatException if the first field is not an integer.
			    var keyframe = new FACEKEYFRAME( int.Parse( s[ 0 ] ), texname );
				this.listFaceInfo.Add( keyframe );
			}
		}
	}

    /// <summary>
    /// Equal when the references match and the keyframe lists match entry by entry in order.
    /// </summary>
    public override bool Equals(object obj)
    {
		if( obj == null || this.GetType() != obj.GetType() )
		{
			return false;
		}
		QmaAvatarFaceAnimData cls = obj as QmaAvatarFaceAnimData;

		if( this.reference.CompareTo( cls.reference ) != 0 )
		{
			return false;
		}
		if( this.listFaceInfo.Count != cls.listFaceInfo.Count )
		{
			return false;
		}
		for( int i = 0; i < this.listFaceInfo.Count; ++i )
		{
			if( this.listFaceInfo[ i ].Equals( cls.listFaceInfo[ i ] ) == false )
			{
				return false;
			}
		}
		return true;
	}

	public override int GetHashCode(){
		return base.GetHashCode();
	}
}
