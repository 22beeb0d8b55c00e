/*
 * Shows a limit-break result from a Hashtable of scene arguments: the base fragment thumbnail, one
 * thumbnail per material id and a text summary. The summary joins a limit-break line and a stat
 * line, both built with a helper that skips zero values, followed by a skill level line and bonus
 * skill lines. The header is hidden while the scene lives and shown again on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FragmentsLimitBreakResultOld : MyPageSceneBase
{
    [SerializeField] private Transform                     _baseFragmentsRoot;
    [SerializeField] private RectTransform                 _materialFragmentsRoot;
    [SerializeField] private FragmentsListLevelUpAnimSozai _objMaterialFragmentsAttach;
    [SerializeField] private CircleLayoutGroup             _circleLayoutGroup;

    [SerializeField] private Text _resultText;

    [SerializeField] private Button _exitButton;

    private void Awake()
    {
        base.Awake();

        HeaderStatus.SetEnable(false);
    }

    private void OnDestroy()
    {
        HeaderStatus.SetEnable(true);
    }

    protected override IEnumerator Start()
    {
        Hashtable sceneArgs = this.userData.sceneArg as Hashtable;

        ulong baseSerialId = (ulong)sceneArgs["baseSerialId"];
        
        QmaFragmentsData baseCache = ResponseCacheBase<FragmentsCache>.Instance.Find(baseSerialId);

        Thumbnail.FragmentsThumbnail baseThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(_baseFragmentsRoot, Thumbnail.Factory.ThumbnailSize.Normal);

        baseThumbnail.SetFromInstance(baseCache);

        baseThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
        baseThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
        baseThumbnail.thumbnailNameVisible = false;

        List<uint> materialFragmentsIds = (List<uint>)sceneArgs["materialFragmentsIds"];

        // Every material id gets its own slot; each clone is switched on because it keeps the
        // template's active state.
        for(int i = 0; i < materialFragmentsIds.Count; ++i)
        {
            FragmentsListLevelUpAnimSozai obj = GameObject.Instantiate( _objMaterialFragmentsAttach, _materialFragmentsRoot );
            obj.gameObject.SetActive(true);

            Thumbnail.FragmentsThumbnail materialThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(obj.transform, Thumbnail.Factory.ThumbnailSize.Normal);

            materialThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
            materialThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);

            QmaTableTypes.FragmentsDetail detail = Master.FragmentsAccessor.Find(materialFragmentsIds[i]);
            materialThumbnail.SetFromDetail(detail);

            materialThumbnail.thumbnailNameVisible = false;
        }

        _circleLayoutGroup.SetLayoutVertical();

        string result = (string)sceneArgs["resultText"];

        FragmentsLevelupStatusInfo lvUpInfo = (FragmentsLevelupStatusInfo)sceneArgs["lvUpStatusInfo"];
        FragmentsMergeResultWindow.LimitBreakLevelupStatusInfo lbLvUpInfo = (FragmentsMergeResultWindow.LimitBreakLevelupStatusInfo)sceneArgs["limitBreakLvUpStatusInfo"];

        // Appends one formatted value. It skips the value when it is zero (arg is unsigned, so <=
        // 0 means 0), and puts a full-width space first when insertSpace is set and the builder
        // already has text.
        System.Action<System.Text.StringBuilder, string, uint, bool> stringAdder = ((sb, format, arg, insertSpace) => {
            if (arg <= 0)
            {
                return;
            }
            if (sb.Length > 0 && insertSpace)
            {
                sb.Append("　"); // 全角スペース
            }
            sb.AppendFormat(format, arg);
        });

        System.Text.StringBuilder lbSb = new System.Text.StringBuilder();

        stringAdder(lbSb, "限界突破数＋{0}", lbLvUpInfo.LimitBreakLv, true);
        stringAdder(lbSb, "レベル上限＋{0}", lbLvUpInfo.MaxLv, true);
        stringAdder(lbSb, "レベル＋{0}",     lbLvUpInfo.Lv, true);
        lbSb.AppendLine();

        System.Text.StringBuilder baseSb = new System.Text.StringBuilder();

        stringAdder(baseSb, "体力＋{0}",     lvUpInfo.Hp, true);
        stringAdder(baseSb, "攻撃力＋{0}",   lvUpInfo.Atk, true);
        stringAdder(baseSb, "防御力＋{0}",   lvUpInfo.Def, true);
        stringAdder(baseSb, "行動力＋{0}",   lvUpInfo.Tec, true);
        // The stat line gets its own break only when at least one stat was nonzero, so no blank
        // line appears.
        if (baseSb.Length > 0)
        {
            baseSb.AppendLine();
        }
        // Skill level is appended without a space, and a line break follows even when the value
        // was skipped.
        stringAdder(baseSb, "スキルレベル+{0}", lbLvUpInfo.SkillLevel, false);
        baseSb.AppendLine();

        // Bonus skills go one per line, with no break after the last.
        for (int i = 0; i < lbLvUpInfo.BonusSkill.Count; i++)
        {
            baseSb.Append(lbLvUpInfo.BonusSkill[i]);
            if (i != lbLvUpInfo.BonusSkill.Count - 1) // 最後のやつ以外なら改行をつける
            {
                baseSb.AppendLine();
            }
        }
        


        // The limit-break text comes first, then the stat and skill text.
        _resultText.text = lbSb.ToString() + baseSb.ToString();

        _exitButton.onClick.AddListener( OnTapExitButton );

        SoundPlayer.PlaySe("SD_SYNTH1");

        yield return base.Start();
    }

    private void OnTapExitButton()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        Exit();
    }
}
