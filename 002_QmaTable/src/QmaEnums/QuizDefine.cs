namespace QmaEnums
{
    #region Enum

    /// <summary>
    /// クイズのジャンル
    /// </summary>
    public enum QuizGenre
    {
        /// <summary>
        /// Anime is pinned to 1, and the later genres run on to Nongenre at 8.
        /// </summary>
        Anime=1,     // アニメ
        Sports,      // スポーツ
        Geinou,      // 芸能
        Lifestyle,   // 暮らし
        Shakai,      // 社会
        Bunkei,      // 文系
        Rikei,       // 理系
        Nongenre,    // ジャンルなし
    };

    /// <summary>
    /// クイズタイプ
    /// </summary>
    public enum QuizType      // @MEMO DBに登録してあるクイズタイプに合わせて！
    {
        /// <summary>
        /// The values are explicit and have to match the quiz type ids held in the DB. Change them
        /// only together with that data.
        /// </summary>
        Ox              = 1,    // OX
        Yontaku         = 2,    // 四択
        Rensou          = 3,    // ○○連想クイズ
        Narabekae       = 4,    // 並べ替え
        Yonmoji         = 5,    // 四択・空欄補充クイズ
        Typing          = 6,    // A→B連想クイズ
        Cube            = 7,    // キューブクイズ
        Effect          = 8,    // エフェクトクイズ
        Ichimontatou    = 9,    // 一問多答クイズ
        Junbanate       = 10,   // 順番当てクイズ
        Senmusubi       = 11,   // 線結びクイズ
        Slot            = 12,   // スロットクイズ
        Touch           = 13,   // タッチクイズ
        Mojipanel       = 14,   // 文字パネルクイズ
        Tatorelay       = 15,   // 叩いてリレークイズ
        Hayaimonogachi  = 16,   // 早いもの勝ちクイズ
        Groupwake       = 17,   // グループ分けクイズ
        Choutatou       = 18,   // 超多答クイズ@MEMO 多答の上位版、仕様が違うので別問題として登録
        Choushiwake     = 19,   // 超仕分けクイズ@MEMO 仕分けの上位版、仕様が違うので別問題として登録
        Choukinjichi    = 20,   // 超近似値クイズ
    };

    // クイズタイプ
    public enum QuizExecFixedFormat      // @MEMO DBに登録してあるクイズタイプに合わせて！
    {
        /// <summary>
        /// Most members are the matching QuizType value plus 10000, for example Junbanate 10
        /// becomes 10010. Mojipanel and Choutatou keep their raw QuizType values 14 and 18.
        /// </summary>
        Ox              = 10001,    // OX
        Yontaku         = 10002,    // 四択
        Rensou          = 10003,    // ○○連想クイズ
        Narabekae       = 10004,    // 並べ替え
        Junbanate       = 10010,    // 順番当てクイズ
        Senmusubi       = 10011,    // 線結びクイズ
        Slot            = 10012,    // スロットクイズ
        Mojipanel       = 14,   // 文字パネルクイズ
        Choutatou       = 18,    // 超多答クイズ@MEMO 多答の上位版、仕様が違うので別問題として登録
    };
    #endregion //Enum
}
