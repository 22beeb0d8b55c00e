/// <summary>
/// Shows a character's level rewards as rows cloned from a template item, one row per entry the
/// skill master table returns for that character, and dims the rows whose level the character has
/// not reached yet. Start makes the close button unregister the back-key handler, and RegistBackKey
/// makes the back key press that same button, so either way of closing removes the same handler.
/// Setup removes the rows from any earlier run before building new ones, so it can be called again
/// on the same window.
/// </summary>
public class CharaDetailRewardWindow : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Regist and Unregist must both use this same key, or the close button would not remove the
    /// handler that the back key uses.
    /// </summary>
    private const string BackKey = "CharaDetailRewardWindowKey";
    [UnityEngine.SerializeField]
    [ObjNullChecker.NotNull]
    private CharaDetailRewardItem baseItem;
    [UnityEngine.SerializeField]
    [ObjNullChecker.NotNull]
    private UnityEngine.UI.Button closeButton;
    public CharaDetailRewardWindow() {
    }
    private void Start() {
        closeButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            SingletonBehaviour<BackKeyManager>.Instance.Unregist(BackKey);
            return;
        } ));
    }
    public void RegistBackKey() {
        SingletonBehaviour<BackKeyManager>.Instance.Regist(BackKey, new UnityEngine.Events.UnityAction(() => {
            closeButton.onClick.Invoke();
            return;
        } ));
    }
    public System.Collections.IEnumerator Setup(QmaCharacterInstanceData _characterInstanceData) {
        // The template is hidden but stays a child, and the cleanup loop skips it, so later calls
        // can still clone it.
        baseItem.gameObject.SetActive(false);
        for (int index = 0; index < transform.childCount; index++) {
            UnityEngine.Transform child = transform.GetChild(index);
            if (child.gameObject.GetInstanceID() == baseItem.gameObject.GetInstanceID()) {
                continue;
            }
            // Unity does not destroy the object until later in the frame, so childCount does not
            // drop during this loop and the index stays valid.
            UnityEngine.Object.DestroyObject(child.gameObject);
        }
        System.Collections.Generic.List<QmaTableTypes.CharacterSkillDetail> masterList = Master.CharacterSkillAccessor.Find(_characterInstanceData.CharaId);
        uint charaLevel = _characterInstanceData.Level;
        for (int i = 0; i < masterList.Count; i++) {
            QmaTableTypes.CharacterSkillDetail detail = masterList[i];
            QmaEnums.LevelBonusType bonusType = detail.category;
            CharaDetailRewardItem item = UnityEngine.Object.Instantiate<CharaDetailRewardItem>(baseItem, transform);
            item.gameObject.SetActive(true);
            item.LvText = detail.level;
            // Each category sets one text and hides the other two; a category not listed here
            // leaves all three texts as they were on the template.
            switch (bonusType) {
            case QmaEnums.LevelBonusType.AddSkill:
                uint skillId = detail.bonus;
                QmaTableTypes.SkillDetail skill = Master.SkillAccessor.Find(skillId);
                item.SkillText = skill.name;
                item.StatusTextEnable = false;
                item.StoryTextEnable = false;
                break;
            case QmaEnums.LevelBonusType.UpHp:
                // For example, a bonus of 20 shows the HP word followed by "+20".
                item.StatusText = Master.StringAccessor.Get("WORD_HP_JP") + "+" + detail.bonus;
                item.SkillTextEnable = false;
                item.StoryTextEnable = false;
                break;
            case QmaEnums.LevelBonusType.UpAtk:
                item.StatusText = Master.StringAccessor.Get("WORD_ATK_JP") + "+" + detail.bonus;
                item.SkillTextEnable = false;
                item.StoryTextEnable = false;
                break;
            case QmaEnums.LevelBonusType.UpDef:
                item.StatusText = Master.StringAccessor.Get("WORD_DEF_JP") + "+" + detail.bonus;
                item.SkillTextEnable = false;
                item.StoryTextEnable = false;
                break;
            case QmaEnums.LevelBonusType.UpMnd:
                item.StatusText = Master.StringAccessor.Get("WORD_MIN_JP") + "+" + detail.bonus;
                item.SkillTextEnable = false;
                item.StoryTextEnable = false;
                break;
            case QmaEnums.LevelBonusType.UpTec:
                item.StatusText = Master.StringAccessor.Get("WORD_TEC_JP") + "+" + detail.bonus;
                item.SkillTextEnable = false;
                item.StoryTextEnable = false;
                break;
            }
            // With a character level of 10, a row for level 12 is drawn at half alpha, while rows
            // for levels 10 and below are fully opaque.
            if (detail.level > charaLevel) {
                item.Alpha = 0.5f;
            } else {
                item.Alpha = 1f;
            }
        }
        // All rows are already built by this point; the coroutine only waits one frame before it
        // ends.
        yield return null;
    }
}
