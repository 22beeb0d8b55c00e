using UnityEngine;
using UnityEngine.UI;

namespace QScript.Function.ADV
{
    /// <summary>
    /// メッセージデータ関連を定義してます。
    /// </summary>
    #region メッセージデータ関連

    /// <summary>
    /// キャラの配置位置
    /// </summary>
    public enum CharaPos
    {
        /// <summary>
        /// Invalid is -1 so that Left gets 0 and the placed positions stay 0-based. Reordering
        /// Left, Right and Center changes their numeric values.
        /// </summary>
        Invalid = -1,
        Left,       // 左
        Right,      // 右
        Center,     // 中央
    }

    /// <summary>
    /// キャラのエフェクトの配置位置
    /// </summary>
    public enum CharaEffectTarget
    {
        /// <summary>
        /// As with CharaPos, Invalid sits at -1 and the real targets count up from 0.
        /// </summary>
        Invalid = -1,
        HeadOver,   // 頭上
        Head,       // 頭
        Breast,     // 胸
    }

    /// <summary>
    /// キャラのエフェクト
    /// </summary>
    public enum CharaEffect
    {
        /// <summary>
        /// Unlike the neighbouring enums, Invalid here is 0, so a default CharaEffect means no
        /// effect, and the real effects start at 1.
        /// </summary>
        Invalid = 0,    // インバリッド
        Exclamation,    // !表示
        Question,       // ？表示
        Plesure,        // 喜び
        Anger,          // 怒り
        Trouble,        // 困り
        Sweat,          // 汗
    }

    /// <summary>
    /// 差分画像
    /// </summary>
    public enum FacePattern
    {
        /// <summary>
        /// Normal is pinned to 0, and each later face takes the next value in order. Inserting a
        /// face in the middle renumbers every face after it.
        /// </summary>
        Invalid = -1,
        Normal = 0,     // のーまる
        Joy,            // 喜
        Happy,          // 笑顔
        Laugh,          // 大笑
        Angry,          // 怒
        Sad,            // 哀
        Bashful,        // 照
        Serious,        // 真剣
        Finish,         // 断念
        Surprise,       // 驚き
        BitterSmile,    // 苦笑い
    }

    /// <summary>
    /// エフェクト
    /// </summary>
    public enum Effect
    {
        /// <summary>
        /// All values after Invalid are implicit and run on without gaps through the BG and zoom
        /// groups, so BlackIn is 0 and PanDown is 17. Add new effects only at the end to keep
        /// existing numbers stable.
        /// </summary>
        Invalid = -1,
        BlackIn,    // ブラック
        BlackOut,   // ブラック解除
        WhiteIn,    // ホワイトイン
        WhiteOut,   // ホワイトアウト
        Shake,      // 小
        ShakeLoop,  // 小 ループ
        Flash,      // 白フラッシュ

        BGFadeInBlack,  // BGのみフェードイン
        BGFadeOutBlack, // BGのみフェードアウト
        BGFadeInWhite,  // BGのみフェードイン
        BGFadeOutWhite, // BGのみフェードアウト
        BGShakeS,   // 小（BGのみ）
        BGShakeL,   // 大（BGのみ）
        BGShakeLoop,// ループ（BGのみ）
        BGFlash,    // 白フラッシュ（BGのみ）

        BGBlurIn,   // BGぼかし
        BGBlurOut,  // BGぼかし解除

        ZoomIn,     // BGズームイン
        PanUp,      // BGパンアップ
        PanDown,    // BGパンダウン
    }

    /// <summary>
    /// 表示モード
    /// </summary>
    public enum DispMode
    {
        /// <summary>
        /// Stand is 0 and Illust is 1.
        /// </summary>
        Invalid = -1,
        Stand,  // 立絵
        Illust, // イラスト
    }

    /// <summary>
    /// 背景の番号
    /// </summary>
    public enum BGNo
    {
        /// <summary>
        /// BG1 is 0, so a BGNo value can serve as a 0-based index.
        /// </summary>
        BG1 = 0,    // BG1
        BG2,        // BG2
        BG3,        // BG3
    }

    /// <summary>
    /// ポップアップの表示位置
    /// </summary>
    public enum PopupPos
    {
        /// <summary>
        /// The values form a 3x3 grid read row by row, so value = row * 3 + column. For example,
        /// Right is row 1, column 2, which gives 1 * 3 + 2 = 5.
        /// </summary>
        UpLeft      = 0,    // 左上
        UpCenter    = 1,    // 上部中央
        UpRight     = 2,    // 右上
        Left        = 3,    // 左
        Center      = 4,    // 中央
        Right       = 5,    // 右
        BottomLeft  = 6,    // 左下
        BottomCenter= 7,    // 下部中央
        BottomRight = 8,    // 右下
    }

    /// <summary>
    /// ウィンドウの位置
    /// </summary>
    public enum MessageWindowPos
    {
        /// <summary>
        /// Up, Center and Bottom follow the middle column of the PopupPos grid as 0, 1 and 2.
        /// </summary>
        Up = 0,     // 上
        Center = 1, // 中央
        Bottom = 2, // 下
    }

    /// <summary>
    /// 吹き出しのタイプ
    /// </summary>
    public enum BaloonType
    {
        Invalid = -1,
        /// <summary>
        /// Each balloon shape comes in Left/Center pairs. The even values are Left and the odd
        /// values are Center.
        /// </summary>
        NormalLeft = 0,
        NormalCenter = 1,
        ThinkLeft = 2,
        ThinkCenter = 3,
        ShoutLeft = 4,
        ShoutCenter = 5,
    }

    /// <summary>
    /// ダイアログ処理
    /// </summary>
    public enum DialogKind
    {
        Invalid = -1,
        ImageAndOk = 0,
        ImagePopup = 1,
    }

    /// <summary>
    /// 文字のサイズ
    /// </summary>
    public enum TextSize
    {
        /// <summary>
        /// Small is 0, Normal is 1 and Large is 2.
        /// </summary>
        Invalid = -1,
        Small,
        Normal,
        Large,       
    }

    /// <summary>
    /// キャラのアニメ
    /// </summary>
    public enum CharaAnime
    {
        /// <summary>
        /// Both Invalid (-1) and None (0) exist, so "no animation" and "not set" are different
        /// values.
        /// </summary>
        Invalid = -1,
        None = 0,
        Idle,           // 通常状態のアニメ
        SlideIn,        // 画面内へのスライドイン
        SlideOut,       // 画面外へのスライドアウト
        ZoomIn,         // 拡大
        ZoomOut,        // 縮小
        Hop,            // ホップ
        Surprise,       // 驚く
    }

    #endregion

}
