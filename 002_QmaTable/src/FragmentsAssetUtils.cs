/*
 * Builds the names and paths of fragment illustration assets from a prefab name and a size. Each
 * size maps to a suffix, and the suffix is added both to the folder and to the file name. The
 * plain path starts at "Card/", and the full variants add the "Assets/BundleDeferred/" prefix.
 * ThumbSizeToFragmentsSize converts the thumbnail component's own size enum into this one.
 */
using System.IO;

/// <summary>
/// 欠片アセットのローダー
/// </summary>
public static class FragmentsAssetUtils
{
	/// <summary>
	/// Implicit values are ThumbnailSS=0, ThumbnailS=1, Thumbnail=2 and Event=3, and Default is the
	/// same value as ThumbnailS. FragmentsAssetsLoader compares these numbers directly, so
	/// reordering the members changes how assets load.
	/// </summary>
	public enum FragmentsSize
	{
		ThumbnailSS,
		ThumbnailS,
		Thumbnail,
		Event,
		Default = ThumbnailS
	}

	public static string GetFragmentsAssetSuffix( FragmentsSize size )
	{
		// "_th" stays in place for any value outside the four cases, such as an int cast to the
		// enum.
		string suffix = "_th";
		switch( size )
		{
		case FragmentsSize.Thumbnail:	 suffix	= "_th"; break;
		case FragmentsSize.ThumbnailS:	 suffix	= "_th_s"; break;
		case FragmentsSize.ThumbnailSS:  suffix	= "_th_ss"; break;
		case FragmentsSize.Event:		 suffix	= "_ev"; break;
		}
		return suffix;
	}

	public static string GetFragmentsAssetName( string prefabName, FragmentsSize size = FragmentsSize.ThumbnailS )
	{
		string suffix = GetFragmentsAssetSuffix( size );
		// Path.GetFileName keeps only the last path segment, so "a/ill_1" with ThumbnailS gives
		// "ill_1_th_s".
		string assetname = Path.GetFileName(prefabName) + suffix;
		return assetname;
	}

	/// <summary>
	/// サムネイル欠片アセットへのパスを生成
	/// </summary>
	public static string GetFragmentsIllustPath( string prefabName, FragmentsSize size = FragmentsSize.ThumbnailS )
	{
		return GetFragmentsIllustPathWithoutExt( prefabName, size ) + ".png";
	}

	/// <summary>
	/// サムネイル欠片アセットへのパスを生成
	/// </summary>
	public static string GetFragmentsIllustPathWithoutExt( string prefabName, FragmentsSize size = FragmentsSize.ThumbnailS )
	{
		// 末尾にパスセパレーターが付かないパターン
		string suffix = GetFragmentsAssetSuffix( size );
		string assetname = GetFragmentsAssetName( prefabName, size );
		// The folder keeps the whole prefabName while the file uses only its last segment. With
		// Event, "ill_1" gives "Card/ill_1_ev/ill_1_ev", and "a/ill_1" with ThumbnailS gives
		// "Card/a/ill_1_th_s/ill_1_th_s".
		return "Card/" + prefabName + suffix + "/" + assetname;
	}
	
	/// <summary>
	/// サムネイル欠片アセットへのパスを生成(フルパス="Assets/BundleDeferred/Card/[prefab名]/ill_id_No_th.png")
	/// </summary>
	public static string GetFragmentsIllustFullPath( string prefabName, FragmentsSize size = FragmentsSize.ThumbnailS )
	{
		return "Assets/BundleDeferred/" + GetFragmentsIllustPath( prefabName, size );
	}
	
	/// <summary>
	/// サムネイル欠片アセットへのパスを生成(フルパス="Assets/BundleDeferred/Card/[prefab名]/ill_id_No_th")
	/// </summary>
	public static string GetFragmentsIllustFullPathWithoutExt( string prefabName, FragmentsSize size = FragmentsSize.ThumbnailS )
	{
		return "Assets/BundleDeferred/" + GetFragmentsIllustPathWithoutExt( prefabName, size );
	}

    /*
     * サムネのサイズを　ここのCS郡独自のサイズ指定から、
     * OSS版のsize指定に変換する
     */ 
    public static FragmentsSize ThumbSizeToFragmentsSize(Thumbnail.ElementIllust.FragmentsIllustSize size)
    {
        //既存の小サムネがあれ小に変換する
        FragmentsSize conveted = FragmentsSize.ThumbnailS;
        // Members are mapped by matching name; any value not listed keeps ThumbnailS.
        switch (size)
        {
            case Thumbnail.ElementIllust.FragmentsIllustSize.Thumbnail:
                conveted = FragmentsSize.Thumbnail;
                break;
            case Thumbnail.ElementIllust.FragmentsIllustSize.ThumbnailS:
                conveted = FragmentsSize.ThumbnailS;
                break;
            case Thumbnail.ElementIllust.FragmentsIllustSize.ThumbnailSS:
                conveted = FragmentsSize.ThumbnailSS;
                break;
            case Thumbnail.ElementIllust.FragmentsIllustSize.Event:
                conveted = FragmentsSize.Event;
                break;
        }

        return conveted;
    }
}

// EOF
