/*
 * Keeps the player's block and reflection standby state and mirrors each change onto the Animator
 * as a start or end trigger.
 */
using UnityEngine;

namespace GameEffects
{
    /// <summary>
    /// プレイヤーのガード発動時テキストの管理クラス
    /// </summary>
    public class GameFlyTextStandby : MonoBehaviour
    {
        #region 変数
        [SerializeField] private Animator _animator;// アニメーター
        private bool _blockStandby;                 // プリロード済み:ブロック
        private bool _reflectStandby;               // プリロード済み:リフレクト
        #endregion // 変数

        #region プロパティ
        /// <summary>  プリロード済み:ブロック  </summary>
        public bool blockStandby
        {
            get { return _blockStandby; }
            set
            {
                // Every assignment fires a trigger even if the value has not changed, so setting
                // true twice fires "block standby" twice.
                _blockStandby = value;
                _animator.SetTrigger(_blockStandby ? "block standby" : "block end");
            }
        }
        /// <summary>  プリロード済み:リフレクト  </summary>
        public bool reflectStandby
        {
            get { return _reflectStandby; }
            set
            {
                _reflectStandby = value;
                _animator.SetTrigger(_reflectStandby ? "reflection standby" : "reflection end");
            }
        }
        #endregion // プロパティ
    }
}
