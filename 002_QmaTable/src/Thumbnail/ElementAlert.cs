/*
 * Shows one or more alert strings on a thumbnail and cycles through them over time. Alerts are
 * added either by enum, resolved through Master.StringAccessor keys, or by raw string into
 * m_alertTextList, which never holds duplicates. SetAlert replaces the list with a single alert,
 * while AddAlert and RemoveAlert adjust it. Each frame Update derives the current entry from
 * Time.time, swaps the text when the slot changes, and fades it near the end of each slot when
 * more than one alert is listed. Update also hides the element once the list is empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 共通サムネイル - アラート
/// </summary>
namespace Thumbnail
{
    /// <summary>
    /// アラートサムネイル
    /// </summary>
    [Serializable]
    public class ElementAlert : ThumbnailElement
    {
        /// <summary>
        /// アラート種別
        /// </summary>
        public enum Alert
        {
            /// <summary>
            /// ロック済み
            /// </summary>
            Locked,

            /// <summary>
            /// 装備済み
            /// </summary>
            Equipped,

            /// <summary>
            /// フラグメントのスロットが一杯のため装備できない
            /// </summary>
            FragmentsLimit,

            /// <summary>
            /// 当該登録枠はベース（カード）にしか装備できない
            /// </summary>
            BaseSelected,

            /// <summary>
            /// スキルスロットに空きがない場合にロックされたスキルに対して装備指示をした
            /// </summary>
            NotOpen,

            /// <summary>
            /// ページが不足している
            /// </summary>
            PageShortage,

            /// <summary>
            /// 素材が足りない
            /// </summary>
            NotEnoughSozai,
            
            /// <summary>
            /// パーティに参加中なので操作できない
            /// </summary>
            PartyJoined,
            
            /// <summary>
            /// 選択中
            /// </summary>
            Selecting,

            /// <summary>
            /// 持っていない
            /// </summary>
            NotPossession
        }

        /// <summary>
        /// アラートテキスト
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI m_text = null;
        /// <summary>
        /// アラートカンバスグループ
        /// </summary>
        [SerializeField]
        private CanvasGroup m_canvasGroup = null;
        /// <summary>
        /// アラートテキストリスト
        /// </summary>
        [SerializeField]
        private List<string> m_alertTextList = new List<string>();

        /// <summary>
        /// 表示時間
        /// </summary>
        private float m_dispTime = 1;

        /// <summary>
        /// フェードにかける時間
        /// </summary>
        private float m_fadeTime = 0.1f;

        /// <summary>
        /// 前回表示した配列の位置。（-1は未定義）
        /// </summary>
        private int m_preIndex = -1;

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_text.text = string.Empty;
            m_dispTime = 1;
            m_fadeTime = 0.1f;
            // -1 matches no index, so the next Update always writes the text.
            m_preIndex = -1;
            // With the list empty, the next Update hides the element.
            m_alertTextList.Clear();
        }

        /// <summary>
        /// Reset
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            // Both lookups include inactive children.
            m_text = GetComponentInChildren<TextMeshProUGUI>(true);
            m_canvasGroup = GetComponentInChildren<CanvasGroup>(true);
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            // テキストがなければ表示設定をOFFにし終了
            if (m_alertTextList.Count == 0)
            {
                // RemoveAlert and ClearAlert never hide the element themselves; this check does it
                // on the first frame after the list empties.
                Visible = false;
                return;
            }

            // 表示時間から１フレームの経過時間を作成
            float time_unit = Time.time % (m_alertTextList.Count * m_dispTime);

            // 表示時間(小数点切り捨て)で何番目のテキストかを決定
            int index = Mathf.FloorToInt(time_unit) / (int)m_dispTime;

            // 複数文字表示で、表示時間ごとの時間(小数点)
            float dispTime = time_unit - (m_dispTime * index);

            // 前回と違う場合再設定
            if (m_preIndex != index)
            {
                // The text is rewritten only when the slot index changes. Example with 3 alerts of
                // 1 s each: Time.time 7.95 gives 7.95 % 3 = 1.95, which is index 1, 0.95 s into
                // that slot.
                m_preIndex = index;
                m_text.text = m_alertTextList[index];
            }

            // 複数表示中、かつ、フェード時間中の場合処理
            if (1 < m_alertTextList.Count && m_dispTime - dispTime < m_fadeTime)
            {
                // Alpha falls linearly to 0 over the last m_fadeTime of each slot. Continuing the
                // example, 1 − 0.95 = 0.05 is under 0.1, so alpha = 0.05 / 0.1 = 0.5.
                m_canvasGroup.alpha = (m_dispTime - dispTime) / m_fadeTime;
            }
            else
            {
                // Outside the fade window, or with a single alert, the text is fully opaque.
                m_canvasGroup.alpha = 1;
            }
        }

        /// <summary>
        /// アラート追加
        /// </summary>
        /// <param name="_text">追加テキスト</param>
        private void AddAlert(string _text)
        {
            // Visible is turned on whether or not the text is already listed; a duplicate is
            // ignored, so each message appears once per cycle.
            Visible = true;

            if (!m_alertTextList.Contains(_text))
            {
                m_alertTextList.Add(_text);
            }
        }

        /// <summary>
        /// アラート削除
        /// </summary>
        /// <param name="_text">追加テキスト</param>
        private void RemoveAlert(string _text)
        {
            // Removes the matching string if present and does nothing otherwise; hiding is left to
            // Update.
            m_alertTextList.Remove(_text);
        }

        /// <summary>
        /// アラートを設定
        /// </summary>
        /// <param name="_alert">アラート</param>
        public void SetAlert(Alert _alert)
        {
            // Clearing first means the element then holds exactly this one alert.
            ClearAlert();
            AddAlert(_alert);
        }

        /// <summary>
        /// アラート設定
        /// </summary>
        /// <param name="_alertStr">アラート文字</param>
        public void SetAlert(string _alertStr)
        {
            // As above, the list ends up holding only this string.
            ClearAlert();
            AddAlert(_alertStr);
        }

        /// <summary>
        /// アラート削除
        /// </summary>
        /// <param name="_alert">アラート</param>
        public void RemoveAlert(Alert _alert)
        {
            // Removal matches by the resolved message text, so it also removes an identical string
            // added through SetAlert(string).
            RemoveAlert(GetAlertMessage(_alert));
        }

        /// <summary>
        /// アラート追加
        /// </summary>
        /// <param name="_alert">アラート</param>
        public void AddAlert(Alert _alert)
        {
            // Resolves the enum to its localized text, then adds it through the private string
            // overload.
            AddAlert(GetAlertMessage(_alert));
        }

        /// <summary>
        /// アラート取得
        /// </summary>
        /// <param name="_alert">アラート</param>
        /// <returns>アラート文字</returns>
        private string GetAlertMessage(Alert _alert)
        {
            // Every Alert member has a case below; the empty default is returned only for a value
            // outside the enum.
            string alertStr = string.Empty;

            // Note: アラート文字を取得
            switch (_alert)
            {
                case Alert.BaseSelected:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_BASE_SELECTED");
                    break;
                case Alert.Equipped:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_EQUIPPED");
                    break;
                case Alert.FragmentsLimit:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_FRAGMENTS_LIMIT");
                    break;
                case Alert.Locked:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_LOCKED");
                    break;
                case Alert.NotOpen:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_NOT_OPEN");
                    break;
                case Alert.PageShortage:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_PAGE_SHORTAGE");
                    break;
                case Alert.NotEnoughSozai:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_NOT_ENOUGH_SOZAI");
                    break;
                case Alert.PartyJoined:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_PARTY_JOINED");
                    break;
                case Alert.Selecting:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_SELECTING");
                    break;
                case Alert.NotPossession:
                    alertStr = Master.StringAccessor.Get("THUMB_ALERT_NOT_POSSESSION");
                    break;
            }

            return alertStr;
        }

        /// <summary>
        /// アラートテキスト数取得
        /// </summary>
        /// <returns>アラートテキスト数</returns>
        public int GetAlertCount()
        {
            // Counts distinct texts, since duplicates are never added.
            return m_alertTextList.Count;
        }

        /// <summary>
        /// アラート全クリア
        /// </summary>
        public void ClearAlert()
        {
            // Visibility is left to Update, which hides the element once it sees the empty list.
            m_alertTextList.Clear();
        }
    }
}
