/*
 * Holds scale values for thumbnails as a ScriptableObject asset and loads two shared instances
 * from Resources on first access.
 */
using UnityEngine;

/// <summary>
/// アイコン設定 
/// </summary>
[CreateAssetMenu]
public class ThumbnailSettings : ScriptableObject
{
    [SerializeField, Header("スケール"), Range(0, 10), ]
    private float m_scale = 1.0f;
    /// <summary>
    /// Only x and y take the configured scale; z stays at 1.
    /// </summary>
    public Vector3 Scale { get {return new Vector3( m_scale, m_scale, 1.0f );} }

    [SerializeField, Header("アラート文字列スケール"), Range(0, 10), ]
    private float m_scaleAlert = 1.0f;
    public float ScaleAlert { get { return m_scaleAlert; } }

    [SerializeField, Header("名前スケール"), Range(0, 10)]
	private float m_scaleName = 1.0f;
	public Vector3 ScaleName { get { return new Vector3( m_scaleName, m_scaleName, 1.0f ); } }

    private static ThumbnailSettings s_default = null;
    public static ThumbnailSettings Default
    {
        get
        {
            // If no asset exists at that Resources path, the field stays null and the load is
            // tried again on the next access.
            s_default = s_default ?? Resources.Load<ThumbnailSettings>("ThumbnailSettingsDefault");
            return s_default;
        }
    }


	private static ThumbnailSettings s_thumbnailList;

	public static ThumbnailSettings ThumbnailList
    {
	    get
        {
			// The weapon list, avatar list and drop-complete settings all return this one asset,
			// so an edit to it changes all three.
			s_thumbnailList = s_thumbnailList ?? Resources.Load<ThumbnailSettings>("ThumbnailSettingsList");
			return s_thumbnailList;
        }
    }

	// 武器一覧のサムネイル設定
	public static ThumbnailSettings WeponList
    {
	    get
        {
			return ThumbnailList;
        }
    }

	// アバタ一覧のサムネイル設定
	public static ThumbnailSettings AvatarList
    {
	    get
        {
			return ThumbnailList;
        }
    }

	// ドロップコンプリート一覧のサムネイル設定
	public static ThumbnailSettings DropComplete
    {
	    get
        {
			return ThumbnailList;
        }
    }
}
