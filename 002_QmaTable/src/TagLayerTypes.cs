/*
 * Lists the custom tag strings in the order they are added, and gives names to layer indices and
 * tag positions as enums.
 */
using UnityEngine;

public class TagLayerTypes
{
    // 以下の配列から順にタグを追加する
    public static string[] tags = new string[]{
        "fix_object",
        "chara_object",
        "Field Icon"
    };

    // レイヤー
    public enum Layer
    {
        Default         = 0,
        TransparentFX   = 1,
        IgnoreRaycast   = 2,
        Reserve1        = 3,
        Water           = 4,
        UI              = 5,
        Reserve2        = 6,
        Reserve3        = 7,
        field           = 8,
        buillding       = 9,
        BackGround      = 10,
        FieldIcon       = 11,
    };

    // タグ
    public enum Tag
    {
        /// <summary>
        /// Each Tag value is the index of its string in tags; for example, FieldIcon = 2 selects
        /// "Field Icon".
        /// </summary>
        FixObject = 0,  // 被写体
        CharaObject,    // キャラ
        FieldIcon,      // 看板
    };
};
