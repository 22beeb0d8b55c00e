/// <summary>
/// シーンの名称を取得する為のクラス
/// </summary>
public static class SceneName
{
	/// <summary>
	/// Every constant holds a string identical to its own identifier. Because they are const, each
	/// value is copied into every calling assembly when that assembly is compiled, so a changed
	/// value only takes effect once all users are rebuilt.
	/// </summary>
	public const string Achievement = "Achievement";
	public const string ArcadeLinkage = "ArcadeLinkage";
	/// <summary>
	/// The Battle entries run through BattleTarai and sort alphabetically, like the whole first
	/// block, which ends at WorldMapStory.
	/// </summary>
	public const string BattleArrow = "BattleArrow";
	public const string BattleBonusEnemy = "BattleBonusEnemy";
	public const string BattleCustomizeEvent = "BattleCustomizeEvent";
	public const string BattleLance = "BattleLance";
	public const string BattlePickpocket = "BattlePickpocket";
	public const string BattleSawtooth = "BattleSawtooth";
	public const string BattleStd = "BattleStd";
	public const string BattleTakarabako = "BattleTakarabako";
	public const string BattleTarai = "BattleTarai";
	public const string CharaDetail = "CharaDetail";
	public const string CharaEquip = "CharaEquip";
	public const string CharaList = "CharaList";
	public const string CheckAge = "CheckAge";
	public const string Configurations = "Configurations";
	public const string Dictionary = "Dictionary";
	/// <summary>
	/// Identifier and string are identical here as everywhere else, so any rename must change both
	/// together to keep that match.
	/// </summary>
	public const string FragmentsComposition = "FragmentsComposition";
	public const string FragmentsDetials = "FragmentsDetials";
	public const string FragmentsLimitBreak = "FragmentsLimitBreak";
	public const string FragmentsLimitBreakResult = "FragmentsLimitBreakResult";
	public const string FragmentsMarge = "FragmentsMarge";
	public const string FragmentsMargeResult = "FragmentsMargeResult";
	public const string FragmentsSell = "FragmentsSell";
	/// <summary>
	/// FragmentsSell2, like GachaSelect2 and WeaponSell2, is a separate name with its own string
	/// and not an alias of the entry before it.
	/// </summary>
	public const string FragmentsSell2 = "FragmentsSell2";
	public const string FragmentsStory = "FragmentsStory";
	public const string GachaProduct = "GachaProduct";
	public const string GachaResult = "GachaResult";
	public const string GachaSelect = "GachaSelect";
	public const string GachaSelect2 = "GachaSelect2";
	/// <summary>
	/// GamePlay and GamePlayStage are distinct strings; an equality check tells them apart, but a
	/// prefix check on GamePlay would match both.
	/// </summary>
	public const string GamePlay = "GamePlay";
	public const string GamePlayStage = "GamePlayStage";
	public const string GameResult = "GameResult";
	public const string Help = "Help";
	public const string IngameChat = "IngameChat";
	public const string InventoryItem = "InventoryItem";
	public const string LoginBonusForce = "LoginBonusForce";
	public const string LoginBonusList = "LoginBonusList";
	public const string LoginBonusListType = "LoginBonusListType";
	public const string MailBox = "MailBox";
	public const string MarketFragments = "MarketFragments";
	public const string MarketSpellBook = "MarketSpellBook";
	public const string MarketWeapon = "MarketWeapon";
	public const string MatchingLobby = "MatchingLobby";
	public const string MyPage = "MyPage";
	public const string NameInput = "NameInput";
	public const string Notice = "Notice";
	public const string PartyBuild = "PartyBuild";
	public const string PartyCreate = "PartyCreate";
	public const string PartyEdit = "PartyEdit";
	public const string PartyFragments = "PartyFragments";
	public const string PlayerProfile = "PlayerProfile";
	/// <summary>
	/// The Quiz entries run through QuizTutorial. Quiz4taku sorts first because the digit 4 comes
	/// before any letter in ordinal order.
	/// </summary>
	public const string Quiz4taku = "Quiz4taku";
	public const string QuizChoutatou2 = "QuizChoutatou2";
	public const string QuizJunbannate = "QuizJunbannate";
	public const string QuizMojipanel = "QuizMojipanel";
	public const string QuizNarabekae = "QuizNarabekae";
	public const string QuizOX = "QuizOX";
	public const string QuizRensou = "QuizRensou";
	public const string QuizSenmusubi = "QuizSenmusubi";
	public const string QuizSlot = "QuizSlot";
	public const string QuizTutorial = "QuizTutorial";
	public const string ReceptionBox = "ReceptionBox";
	public const string Shop = "Shop";
	public const string ShopAvatar = "ShopAvatar";
	public const string ShopChange = "ShopChange";
	public const string ShopEvent = "ShopEvent";
	public const string ShopGem = "ShopGem";
	public const string SpecialDungeonTop = "SpecialDungeonTop";
	public const string Story = "Story";
	public const string SystemTopUI = "SystemTopUI";
	public const string TakeOverCode = "TakeOverCode";
	public const string Wanted = "Wanted";
	/// <summary>
	/// Several Weapon entries share suffixes with Fragments ones (Composition, Marge, MargeResult,
	/// Sell, Sell2), and each is still its own distinct string.
	/// </summary>
	public const string WeaponComposition = "WeaponComposition";
	public const string WeaponDetail = "WeaponDetail";
	public const string WeaponFragmentsMarge = "WeaponFragmentsMarge";
	public const string WeaponFragmentsMargeResult = "WeaponFragmentsMargeResult";
	public const string WeaponList = "WeaponList";
	public const string WeaponMarge = "WeaponMarge";
	public const string WeaponMargeResult = "WeaponMargeResult";
	public const string WeaponSell = "WeaponSell";
	public const string WeaponSell2 = "WeaponSell2";
	public const string WorldMap = "WorldMap";
	public const string WorldMapStory = "WorldMapStory";
	/// <summary>
	/// A second block starts here. It is alphabetical on its own when case is ignored and is kept
	/// apart from the list above.
	/// </summary>
	public const string AssetDownloadFirst = "AssetDownloadFirst";
	public const string AssetDownloadNext = "AssetDownloadNext";
	public const string AssetDownloadSilent = "AssetDownloadSilent";
	public const string Boot = "Boot";
	/// <summary>
	/// The only value that starts with a lowercase letter. String equality in C# is case-sensitive,
	/// so "Common" would not match it.
	/// </summary>
	public const string common = "common";
	public const string Confirmation = "Confirmation";
	public const string GameRoot = "GameRoot";
	public const string Logo = "Logo";
	public const string Title = "Title";
}
