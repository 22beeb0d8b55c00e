/*
 * A tappable buff icon that shows a skill's small image with a count and, when tapped, opens a
 * tooltip giving the skill's name and description. Create clones the prefab under a parent, then
 * calls SetParameterFromSkillId to fill the image, the count and the cached skill master record,
 * and stores the tooltip area and canvas. The tap handler, wired in Start, reads those three
 * values later, so all of them must be set before the first tap. A count of zero hides the number.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

namespace BuffIcon
{
    public class GameBuffIcon : NumberWithIcon
    {
        private const string PrefabPath = "SceneData/GamePlay/StatusBuffIcon.prefab";
        [SerializeField]
        private Button _btn;

        private TooltipDisplayArea _dispArea;
        private Canvas _canvas;
        private QmaTableTypes.SkillDetail _skillMaster;

        public TooltipDisplayArea dispArea { set { _dispArea = value; } }
        public Canvas canvas { set { _canvas = value; } }

        /// <summary>
        /// Setting the count also sets its visibility: 0 hides the number and any other value shows
        /// it, so an icon created with a count of 0 shows only the skill image until a non-zero
        /// count is assigned.
        /// </summary>
        public override uint number
        {
            set
            {
                base.number = value;
                if (value == 0)
                { hideNumber = true; }
                else
                { hideNumber = false; }
            }
        }

        void Start()
        {
            // The tap listener is registered here, so taps open a tooltip only after the object
            // has started.
            _btn.onClick.AddListener(OnTap);
        }

        /// <summary>
        /// 生成
        /// </summary>
        /// <param name="parent">親トランスフォーム</param>
        /// <param name="skillId">スキルID</param>
        /// <param name="num">所持数</param>
        /// <returns></returns>
        public static GameBuffIcon Create(Transform parent, uint skillId, uint num, TooltipDisplayArea disp, Canvas cnv)
        {
            // Loads the prefab, clones it under parent keeping its local transform, and centres it
            // at the parent's origin. The GameBuffIcon component must be on the prefab root. Skill
            // data, the tooltip area and the canvas are all set before the instance is returned.
            var obj = AbUtil.CreateResourceDefault<GameObject>(PrefabPath);
            var createObj = GameObject.Instantiate(obj) as GameObject;
            createObj.transform.SetParent(parent, false);
            createObj.transform.localPosition = Vector3.zero;
            var cmp = createObj.GetComponent<GameBuffIcon>();
            cmp.SetParameterFromSkillId(skillId, num);
            cmp.dispArea = disp;
            cmp.canvas = cnv;
            return cmp;
        }

        /// <summary>
        /// スキルIDからパラメータセット
        /// </summary>
        /// <param name="skillId"></param>
        public void SetParameterFromSkillId(uint skillId, uint num)
        {
            // Resolves the skill's icon name and then its small-size path, and sets both the image
            // and the count. It also caches the skill master record that OnTap reads.
            var iconName = IconUtility.skill.GetName(skillId);
            var icon = IconUtility.skill.GetPath(IconUtility.IconSize.Small, iconName);
            SetParameter(icon, num);
            _skillMaster = Master.SkillAccessor.Find(skillId);
        }

        /// <summary>
        /// スキルIDからパラメータセット
        /// </summary>
        /// <param name="skillId"></param>
        public void SetParameterFromSkillId(uint skillId)
        {
            // Does the same lookup but changes only the image and the cached record, leaving the
            // displayed count untouched; the manager uses this to swap artwork on an icon that
            // already exists.
            var iconName = IconUtility.skill.GetName(skillId);
            var icon = IconUtility.skill.GetPath(IconUtility.IconSize.Small, iconName);
            SetIcon(icon);
            _skillMaster = Master.SkillAccessor.Find(skillId);
        }

        /// <summary>
        /// タップされたとき
        /// </summary>
        private void OnTap()
        {
            // The tooltip text is the skill name in 【】 on its own line, followed by the
            // description after rich-text parsing. _skillMaster is null until
            // SetParameterFromSkillId has run.
            var sb = new StringBuilder();
            sb.Append("【" + _skillMaster.name + "】").AppendLine();
            sb.Append(StringUtil.QMCRichTextParse(_skillMaster.description));
           
            // The icon's own RectTransform is the tooltip's anchor, used together with the display
            // area and canvas handed over in Create.
            RectTransform rt = gameObject.GetComponent<RectTransform>();
            Tooltip.Create(rt, _dispArea, _canvas, sb.ToString());
        }

        [Conditional("DEBUG"), Conditional("DEBUG_GAME_LOGGER")]
        public void Log()
        {
        }
    }
}
