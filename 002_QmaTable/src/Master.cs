/// <summary>
/// Gathers the table accessors behind one static class. Each property forwards to that accessor's
/// static GetInstance. Load calls GetInstance on the same accessors up front and throws the results
/// away, and Unload calls each accessor's static Unload. Master has no fields, so all state lives
/// in the accessor classes. The property list, Load and Unload name the same accessors in the same
/// alphabetical order, line for line. AssetsSearchPathTable and AvatarCubeMapTable are not in these
/// lists; they are loaded and unloaded through their own static methods.
/// </summary>
public class Master {
    /// <summary>
    /// Like every property below, this getter calls GetInstance on each read instead of storing the
    /// result. A caller that keeps the returned reference across Master.Unload still holds the
    /// object it got earlier, while a fresh property read asks the accessor again. Reading a
    /// property is therefore only as cheap as a repeated GetInstance call on that accessor.
    /// </summary>
    public static QmaTable.AchievementAccessor AchievementAccessor { get { return QmaTable.AchievementAccessor.GetInstance(); } }
    public static QmaTable.AchievementRewardAccessor AchievementRewardAccessor { get { return QmaTable.AchievementRewardAccessor.GetInstance(); } }
    public static QmaTable.AlbumLevelAccessor AlbumLevelAccessor { get { return QmaTable.AlbumLevelAccessor.GetInstance(); } }
    public static QmaTable.AssetsbundleAccessor AssetsbundleAccessor { get { return QmaTable.AssetsbundleAccessor.GetInstance(); } }
    public static QmaTable.AvatarItemAccessor AvatarItemAccessor { get { return QmaTable.AvatarItemAccessor.GetInstance(); } }
    public static QmaTable.BattleBgAccessor BattleBgAccessor { get { return QmaTable.BattleBgAccessor.GetInstance(); } }
    public static QmaTable.BattleParamAccessor BattleParamAccessor { get { return QmaTable.BattleParamAccessor.GetInstance(); } }
    public static QmaTable.BattleVoiceAccessor BattleVoiceAccessor { get { return QmaTable.BattleVoiceAccessor.GetInstance(); } }
    public static QmaTable.BotExcellenceAccessor BotExcellenceAccessor { get { return QmaTable.BotExcellenceAccessor.GetInstance(); } }
    public static QmaTable.BotPersonalityAccessor BotPersonalityAccessor { get { return QmaTable.BotPersonalityAccessor.GetInstance(); } }
    public static QmaTable.BuffIconAccessor BuffIconAccessor { get { return QmaTable.BuffIconAccessor.GetInstance(); } }
    public static QmaTable.CharaVoiceAccessor CharaVoiceAccessor { get { return QmaTable.CharaVoiceAccessor.GetInstance(); } }
    /// <summary>
    /// AvatarPartsInfoList.SelectPartsInfo reads this accessor through Find with a CharaId. It does
    /// so once for the requested character and then for every id from 0 to 20 while looking for
    /// characters of the same sex, so the character table has to be reachable whenever avatar parts
    /// are selected that way.
    /// </summary>
    public static QmaTable.CharacterAccessor CharacterAccessor { get { return QmaTable.CharacterAccessor.GetInstance(); } }
    public static QmaTable.CharacterLevelAccessor CharacterLevelAccessor { get { return QmaTable.CharacterLevelAccessor.GetInstance(); } }
    public static QmaTable.CharacterScenarioAccessor CharacterScenarioAccessor { get { return QmaTable.CharacterScenarioAccessor.GetInstance(); } }
    public static QmaTable.CharacterSkillAccessor CharacterSkillAccessor { get { return QmaTable.CharacterSkillAccessor.GetInstance(); } }
    public static QmaTable.CommonLevelAccessor CommonLevelAccessor { get { return QmaTable.CommonLevelAccessor.GetInstance(); } }
    /// <summary>
    /// These dungeon accessors sit among the rest in plain alphabetical order. The order of the
    /// properties has no effect on behaviour because each getter is independent; only the call
    /// order in Load and Unload decides which accessor is reached first.
    /// </summary>
    public static QmaTable.DungeonDropAccessor DungeonDropAccessor { get { return QmaTable.DungeonDropAccessor.GetInstance(); } }
    public static QmaTable.DungeonDropCompleteAccessor DungeonDropCompleteAccessor { get { return QmaTable.DungeonDropCompleteAccessor.GetInstance(); } }
    public static QmaTable.DungeonEventAccessor DungeonEventAccessor { get { return QmaTable.DungeonEventAccessor.GetInstance(); } }
    public static QmaTable.DungeonEventProbAccessor DungeonEventProbAccessor { get { return QmaTable.DungeonEventProbAccessor.GetInstance(); } }
    public static QmaTable.DungeonFloorAccessor DungeonFloorAccessor { get { return QmaTable.DungeonFloorAccessor.GetInstance(); } }
    public static QmaTable.DungeonFloorScenarioAccessor DungeonFloorScenarioAccessor { get { return QmaTable.DungeonFloorScenarioAccessor.GetInstance(); } }
    public static QmaTable.DungeonMissionAccessor DungeonMissionAccessor { get { return QmaTable.DungeonMissionAccessor.GetInstance(); } }
    public static QmaTable.DungeonMonsterAccessor DungeonMonsterAccessor { get { return QmaTable.DungeonMonsterAccessor.GetInstance(); } }
    public static QmaTable.DungeonMonsterEmblemAccessor DungeonMonsterEmblemAccessor { get { return QmaTable.DungeonMonsterEmblemAccessor.GetInstance(); } }
    public static QmaTable.DungeonMonsterEnhancementAccessor DungeonMonsterEnhancementAccessor { get { return QmaTable.DungeonMonsterEnhancementAccessor.GetInstance(); } }
    public static QmaTable.DungeonMonsterProbAccessor DungeonMonsterProbAccessor { get { return QmaTable.DungeonMonsterProbAccessor.GetInstance(); } }
    public static QmaTable.DungeonRewardAccessor DungeonRewardAccessor { get { return QmaTable.DungeonRewardAccessor.GetInstance(); } }
    public static QmaTable.DungeonRoomAccessor DungeonRoomAccessor { get { return QmaTable.DungeonRoomAccessor.GetInstance(); } }
    public static QmaTable.EvEventListAccessor EvEventListAccessor { get { return QmaTable.EvEventListAccessor.GetInstance(); } }
    public static QmaTable.EvEventScenarioAccessor EvEventScenarioAccessor { get { return QmaTable.EvEventScenarioAccessor.GetInstance(); } }
    public static QmaTable.FragmentsAccessor FragmentsAccessor { get { return QmaTable.FragmentsAccessor.GetInstance(); } }
    public static QmaTable.FragmentsAlbumRewardAccessor FragmentsAlbumRewardAccessor { get { return QmaTable.FragmentsAlbumRewardAccessor.GetInstance(); } }
    public static QmaTable.FragmentsBonusAccessor FragmentsBonusAccessor { get { return QmaTable.FragmentsBonusAccessor.GetInstance(); } }
    public static QmaTable.FragmentsLimitBreakAccessor FragmentsLimitBreakAccessor { get { return QmaTable.FragmentsLimitBreakAccessor.GetInstance(); } }
    public static QmaTable.FragmentsWeaponSlotAccessor FragmentsWeaponSlotAccessor { get { return QmaTable.FragmentsWeaponSlotAccessor.GetInstance(); } }
    public static QmaTable.ItemAccessor ItemAccessor { get { return QmaTable.ItemAccessor.GetInstance(); } }
    public static QmaTable.LoginBonusAccessor LoginBonusAccessor { get { return QmaTable.LoginBonusAccessor.GetInstance(); } }
    public static QmaTable.LoginBonusRewardAccessor LoginBonusRewardAccessor { get { return QmaTable.LoginBonusRewardAccessor.GetInstance(); } }
    public static QmaTable.MultiFragmentsAccessor MultiFragmentsAccessor { get { return QmaTable.MultiFragmentsAccessor.GetInstance(); } }
    public static QmaTable.MultiQuizLevelAccessor MultiQuizLevelAccessor { get { return QmaTable.MultiQuizLevelAccessor.GetInstance(); } }
    public static QmaTable.MultiRoomAccessor MultiRoomAccessor { get { return QmaTable.MultiRoomAccessor.GetInstance(); } }
    public static QmaTable.NpcWordsAccessor NpcWordsAccessor { get { return QmaTable.NpcWordsAccessor.GetInstance(); } }
    public static QmaTable.PurchasesAccessor PurchasesAccessor { get { return QmaTable.PurchasesAccessor.GetInstance(); } }
    public static QmaTable.PurchasesAppealAccessor PurchasesAppealAccessor { get { return QmaTable.PurchasesAppealAccessor.GetInstance(); } }
    public static QmaTable.PushMessageAccessor PushMessageAccessor { get { return QmaTable.PushMessageAccessor.GetInstance(); } }
    public static QmaTable.QuestChatCharaTalkAccessor QuestChatCharaTalkAccessor { get { return QmaTable.QuestChatCharaTalkAccessor.GetInstance(); } }
    public static QmaTable.QuestChatTalkAccessor QuestChatTalkAccessor { get { return QmaTable.QuestChatTalkAccessor.GetInstance(); } }
    public static QmaTable.QuestScenarioAccessor QuestScenarioAccessor { get { return QmaTable.QuestScenarioAccessor.GetInstance(); } }
    public static QmaTable.ScenarioRewardAccessor ScenarioRewardAccessor { get { return QmaTable.ScenarioRewardAccessor.GetInstance(); } }
    public static QmaTable.ScenarioSceneAssetsAccessor ScenarioSceneAssetsAccessor { get { return QmaTable.ScenarioSceneAssetsAccessor.GetInstance(); } }
    public static QmaTable.SkillAccessor SkillAccessor { get { return QmaTable.SkillAccessor.GetInstance(); } }
    public static QmaTable.SkillEffectAccessor SkillEffectAccessor { get { return QmaTable.SkillEffectAccessor.GetInstance(); } }
    public static QmaTable.SpSkillAccessor SpSkillAccessor { get { return QmaTable.SpSkillAccessor.GetInstance(); } }
    public static QmaTable.SpSkillEffectAccessor SpSkillEffectAccessor { get { return QmaTable.SpSkillEffectAccessor.GetInstance(); } }
    public static QmaTable.SpecialMissionAccessor SpecialMissionAccessor { get { return QmaTable.SpecialMissionAccessor.GetInstance(); } }
    public static QmaTable.SpecialMissionRewardAccessor SpecialMissionRewardAccessor { get { return QmaTable.SpecialMissionRewardAccessor.GetInstance(); } }
    public static QmaTable.SpecialMissionScheduleAccessor SpecialMissionScheduleAccessor { get { return QmaTable.SpecialMissionScheduleAccessor.GetInstance(); } }
    public static QmaTable.StoryBgAccessor StoryBgAccessor { get { return QmaTable.StoryBgAccessor.GetInstance(); } }
    public static QmaTable.StringAccessor StringAccessor { get { return QmaTable.StringAccessor.GetInstance(); } }
    public static QmaTable.TipsAccessor TipsAccessor { get { return QmaTable.TipsAccessor.GetInstance(); } }
    public static QmaTable.TutorialPopHelpAccessor TutorialPopHelpAccessor { get { return QmaTable.TutorialPopHelpAccessor.GetInstance(); } }
    public static QmaTable.UnisonQuizDifficultyAccessor UnisonQuizDifficultyAccessor { get { return QmaTable.UnisonQuizDifficultyAccessor.GetInstance(); } }
    public static QmaTable.WeaponAccessor WeaponAccessor { get { return QmaTable.WeaponAccessor.GetInstance(); } }
    public static QmaTable.WeaponCategoryAccessor WeaponCategoryAccessor { get { return QmaTable.WeaponCategoryAccessor.GetInstance(); } }
    public static QmaTable.WeaponStatusAccessor WeaponStatusAccessor { get { return QmaTable.WeaponStatusAccessor.GetInstance(); } }
    /// <summary>
    /// To add a table, add its property here and a matching line in both Load and Unload. A
    /// property with no Load line still works, but its first GetInstance call then happens at first
    /// use instead of during Load. A property with no Unload line is left as it is by
    /// Master.Unload.
    /// </summary>
    public static QmaTable.WorldDungeonAccessor WorldDungeonAccessor { get { return QmaTable.WorldDungeonAccessor.GetInstance(); } }

    /// <summary>
    /// Touches every accessor by calling GetInstance and discarding the instance. Whatever each
    /// accessor does on that call therefore happens now, in one pass at a point the caller chooses,
    /// rather than on the first property read. The calls run one after another, so an exception
    /// from one accessor ends Load there and the accessors later in the list are never reached.
    /// </summary>
    public static void Load() {
        // The property getters call this very same GetInstance, so calling Load twice, or reading
        // a property after Load, does only what a repeated GetInstance call does for that
        // accessor.
        QmaTable.AchievementAccessor.GetInstance();
        QmaTable.AchievementRewardAccessor.GetInstance();
        QmaTable.AlbumLevelAccessor.GetInstance();
        QmaTable.AssetsbundleAccessor.GetInstance();
        QmaTable.AvatarItemAccessor.GetInstance();
        QmaTable.BattleBgAccessor.GetInstance();
        QmaTable.BattleParamAccessor.GetInstance();
        QmaTable.BattleVoiceAccessor.GetInstance();
        QmaTable.BotExcellenceAccessor.GetInstance();
        QmaTable.BotPersonalityAccessor.GetInstance();
        QmaTable.BuffIconAccessor.GetInstance();
        QmaTable.CharaVoiceAccessor.GetInstance();
        QmaTable.CharacterAccessor.GetInstance();
        QmaTable.CharacterLevelAccessor.GetInstance();
        QmaTable.CharacterScenarioAccessor.GetInstance();
        QmaTable.CharacterSkillAccessor.GetInstance();
        QmaTable.CommonLevelAccessor.GetInstance();
        QmaTable.DungeonDropAccessor.GetInstance();
        QmaTable.DungeonDropCompleteAccessor.GetInstance();
        QmaTable.DungeonEventAccessor.GetInstance();
        QmaTable.DungeonEventProbAccessor.GetInstance();
        QmaTable.DungeonFloorAccessor.GetInstance();
        QmaTable.DungeonFloorScenarioAccessor.GetInstance();
        QmaTable.DungeonMissionAccessor.GetInstance();
        QmaTable.DungeonMonsterAccessor.GetInstance();
        QmaTable.DungeonMonsterEmblemAccessor.GetInstance();
        QmaTable.DungeonMonsterEnhancementAccessor.GetInstance();
        QmaTable.DungeonMonsterProbAccessor.GetInstance();
        QmaTable.DungeonRewardAccessor.GetInstance();
        QmaTable.DungeonRoomAccessor.GetInstance();
        QmaTable.EvEventListAccessor.GetInstance();
        QmaTable.EvEventScenarioAccessor.GetInstance();
        QmaTable.FragmentsAccessor.GetInstance();
        QmaTable.FragmentsAlbumRewardAccessor.GetInstance();
        QmaTable.FragmentsBonusAccessor.GetInstance();
        QmaTable.FragmentsLimitBreakAccessor.GetInstance();
        QmaTable.FragmentsWeaponSlotAccessor.GetInstance();
        QmaTable.ItemAccessor.GetInstance();
        QmaTable.LoginBonusAccessor.GetInstance();
        QmaTable.LoginBonusRewardAccessor.GetInstance();
        QmaTable.MultiFragmentsAccessor.GetInstance();
        QmaTable.MultiQuizLevelAccessor.GetInstance();
        QmaTable.MultiRoomAccessor.GetInstance();
        QmaTable.NpcWordsAccessor.GetInstance();
        QmaTable.PurchasesAccessor.GetInstance();
        QmaTable.PurchasesAppealAccessor.GetInstance();
        QmaTable.PushMessageAccessor.GetInstance();
        QmaTable.QuestChatCharaTalkAccessor.GetInstance();
        QmaTable.QuestChatTalkAccessor.GetInstance();
        QmaTable.QuestScenarioAccessor.GetInstance();
        QmaTable.ScenarioRewardAccessor.GetInstance();
        QmaTable.ScenarioSceneAssetsAccessor.GetInstance();
        QmaTable.SkillAccessor.GetInstance();
        QmaTable.SkillEffectAccessor.GetInstance();
        QmaTable.SpSkillAccessor.GetInstance();
        QmaTable.SpSkillEffectAccessor.GetInstance();
        QmaTable.SpecialMissionAccessor.GetInstance();
        QmaTable.SpecialMissionRewardAccessor.GetInstance();
        QmaTable.SpecialMissionScheduleAccessor.GetInstance();
        QmaTable.StoryBgAccessor.GetInstance();
        QmaTable.StringAccessor.GetInstance();
        QmaTable.TipsAccessor.GetInstance();
        QmaTable.TutorialPopHelpAccessor.GetInstance();
        QmaTable.UnisonQuizDifficultyAccessor.GetInstance();
        QmaTable.WeaponAccessor.GetInstance();
        QmaTable.WeaponCategoryAccessor.GetInstance();
        QmaTable.WeaponStatusAccessor.GetInstance();
        QmaTable.WorldDungeonAccessor.GetInstance();
    }

    /// <summary>
    /// Calls the static Unload of every accessor in the property list, in the same order as Load.
    /// Master keeps no references of its own, so nothing here needs resetting. After this a
    /// property read goes back through GetInstance, and what that returns is decided by the
    /// accessor. As in Load, an exception from one accessor leaves the accessors after it not
    /// unloaded.
    /// </summary>
    public static void Unload() {
        // AssetsSearchPathTable and AvatarCubeMapTable are not touched here. Callers that loaded
        // them must also call their own Unload methods.
        QmaTable.AchievementAccessor.Unload();
        QmaTable.AchievementRewardAccessor.Unload();
        QmaTable.AlbumLevelAccessor.Unload();
        QmaTable.AssetsbundleAccessor.Unload();
        QmaTable.AvatarItemAccessor.Unload();
        QmaTable.BattleBgAccessor.Unload();
        QmaTable.BattleParamAccessor.Unload();
        QmaTable.BattleVoiceAccessor.Unload();
        QmaTable.BotExcellenceAccessor.Unload();
        QmaTable.BotPersonalityAccessor.Unload();
        QmaTable.BuffIconAccessor.Unload();
        QmaTable.CharaVoiceAccessor.Unload();
        QmaTable.CharacterAccessor.Unload();
        QmaTable.CharacterLevelAccessor.Unload();
        QmaTable.CharacterScenarioAccessor.Unload();
        QmaTable.CharacterSkillAccessor.Unload();
        QmaTable.CommonLevelAccessor.Unload();
        QmaTable.DungeonDropAccessor.Unload();
        QmaTable.DungeonDropCompleteAccessor.Unload();
        QmaTable.DungeonEventAccessor.Unload();
        QmaTable.DungeonEventProbAccessor.Unload();
        QmaTable.DungeonFloorAccessor.Unload();
        QmaTable.DungeonFloorScenarioAccessor.Unload();
        QmaTable.DungeonMissionAccessor.Unload();
        QmaTable.DungeonMonsterAccessor.Unload();
        QmaTable.DungeonMonsterEmblemAccessor.Unload();
        QmaTable.DungeonMonsterEnhancementAccessor.Unload();
        QmaTable.DungeonMonsterProbAccessor.Unload();
        QmaTable.DungeonRewardAccessor.Unload();
        QmaTable.DungeonRoomAccessor.Unload();
        QmaTable.EvEventListAccessor.Unload();
        QmaTable.EvEventScenarioAccessor.Unload();
        QmaTable.FragmentsAccessor.Unload();
        QmaTable.FragmentsAlbumRewardAccessor.Unload();
        QmaTable.FragmentsBonusAccessor.Unload();
        QmaTable.FragmentsLimitBreakAccessor.Unload();
        QmaTable.FragmentsWeaponSlotAccessor.Unload();
        QmaTable.ItemAccessor.Unload();
        QmaTable.LoginBonusAccessor.Unload();
        QmaTable.LoginBonusRewardAccessor.Unload();
        QmaTable.MultiFragmentsAccessor.Unload();
        QmaTable.MultiQuizLevelAccessor.Unload();
        QmaTable.MultiRoomAccessor.Unload();
        QmaTable.NpcWordsAccessor.Unload();
        QmaTable.PurchasesAccessor.Unload();
        QmaTable.PurchasesAppealAccessor.Unload();
        QmaTable.PushMessageAccessor.Unload();
        QmaTable.QuestChatCharaTalkAccessor.Unload();
        QmaTable.QuestChatTalkAccessor.Unload();
        QmaTable.QuestScenarioAccessor.Unload();
        QmaTable.ScenarioRewardAccessor.Unload();
        QmaTable.ScenarioSceneAssetsAccessor.Unload();
        QmaTable.SkillAccessor.Unload();
        QmaTable.SkillEffectAccessor.Unload();
        QmaTable.SpSkillAccessor.Unload();
        QmaTable.SpSkillEffectAccessor.Unload();
        QmaTable.SpecialMissionAccessor.Unload();
        QmaTable.SpecialMissionRewardAccessor.Unload();
        QmaTable.SpecialMissionScheduleAccessor.Unload();
        QmaTable.StoryBgAccessor.Unload();
        QmaTable.StringAccessor.Unload();
        QmaTable.TipsAccessor.Unload();
        QmaTable.TutorialPopHelpAccessor.Unload();
        QmaTable.UnisonQuizDifficultyAccessor.Unload();
        QmaTable.WeaponAccessor.Unload();
        QmaTable.WeaponCategoryAccessor.Unload();
        QmaTable.WeaponStatusAccessor.Unload();
        QmaTable.WorldDungeonAccessor.Unload();
    }
}
