/*
 * Shows one character's story scenarios as a list of nodes split into rarity tabs plus an event
 * tab. Init builds m_fctbl from the master scenario table for that character, and each tab change
 * calls resetNodeList. resetNodeList filters that table by tab and open date, takes read status
 * from the scenario cache, orders the nodes and clones one UI node per entry from a template. A
 * node button either plays the story, sending a read request first for unread ones, or claims the
 * reward; both paths disable all node buttons and rebuild the list when done. Tab markers flag
 * tabs that still hold unclaimed scenarios.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static ObjNullChecker;

public class FragmentsStory : MyPageSceneBase
{
    /// <summary>
    /// ノードの状態
    /// </summary>
    enum StateType : int
    {
        NotHave = 0,//読むことができない
        UnRead,     //未読
        Read,       //既読
        Reward,     //報酬受取済み
    }

    /// <summary>
    /// タブの種類N,R,SR,SSR,UR,イベント
    /// </summary>
    enum TabType : int
    {
        TabN = 0,
        TabR,
        TabSR,
        TabSSR,
        TabUR,
        TabEvent,
    }
	
	/// <summary>
	/// One node as shown: ids copied from m_fctbl plus a state taken from the scenario cache; the
	/// two properties query master data on each access.
	/// </summary>
	struct nodeparam_t
	{
		public uint scenarioId;
		public QmaEnums.CharaId characterId;
        public uint fragmentsId;
        public QmaEnums.ScenarioStatus read;
        public StateType state;

		public QmaTableTypes.FragmentsDetail FragmentesDetail{
			get{return Master.FragmentsAccessor.Find(this.fragmentsId);}
		}
		public QmaTableTypes.CharacterScenarioDetail CharacterScenarioDetail{
			get{return Master.CharacterScenarioAccessor.Find(this.scenarioId);}
		}
	}

    /// <summary>
    /// 全てのノードのリクエスト
    /// </summary>
    List<fctbl_t> m_fctbl;
	
	#region GameObject
	[SerializeField, Header("GameObjects")]
	GameObject m_content = null;
	
	#endregion

	/// <summary>
	/// Set by rewardcallback when the reward dialog finishes; CoGeRewordt polls it through
	/// isrewardcallback.
	/// </summary>
	bool m_bRewardCalled;
	QmaEnums.CharaId m_charaId;
    /// <summary>
    /// Tab whose nodes are shown; resetNodeList reads it.
    /// </summary>
    TabType m_tabtype;

    /// <summary>
    /// Nodes cloned from m_NodeSrc; all are destroyed and rebuilt on each resetNodeList.
    /// </summary>
    List<GameObject> m_NodeObj;

    [SerializeField, NotNull]
    GameObject m_NodeSrc;

    [SerializeField, NotNull]
    GameObject[] m_tagGroupObjs;

    /// <summary>
    /// 終了
    /// </summary>
    public override void Exit()
    {
        base.Exit();
    }

    public override void ExitWithWipe(ScreenInfo.WipePattern patern)
    {
        base.ExitWithWipe(patern);
    }

	/// <summary>
	/// ソートリスト取得
	/// </summary>
	/// <param name="charaId"></param>
	/// <returns></returns>
	List<nodeparam_t> createScenarioList(QmaEnums.CharaId charaId,TabType ttype){
		List<QmaScenarioInstanceData> scenarios = ResponseCacheBase<ScenarioCache>.Instance.List;
		List<nodeparam_t> rv = new List<nodeparam_t>();

        System.DateTime now = ServerTime.GetDateTime;

		//読めるストーリーをすべて生成;
		for (uint i=0; i<m_fctbl.Count; i++)
		{
            fctbl_t fctbl = m_fctbl[(int)i];
            // Entries without a fragment (introductions) go only to the event tab; fragment
            // entries go only to the tab matching their rarity.
            if(fctbl.fragmentsId == 0)
            {
                if (ttype != TabType.TabEvent)
                {
                    continue;
                }
            }
            else if (fctbl.tabtype != ttype)
            {
				continue;
			}

            // Entries whose open date is later than the server time stay hidden.
            if(now < fctbl.open_date)
            {   //開放日が来ていない
                continue;
            }

			QmaScenarioInstanceData inst = scenarios.Find (x => x.ScenarioId == fctbl.scenarioId);

            nodeparam_t noded;
            noded = new nodeparam_t();
            noded.scenarioId = fctbl.scenarioId;
            noded.characterId = fctbl.characterId;
            noded.fragmentsId = fctbl.fragmentsId;
            noded.read = QmaEnums.ScenarioStatus.Unread;
            noded.state = StateType.NotHave;
            // A cache entry sets the status; without one the node stays NotHave with Unread
            // status, and a cached status outside the three cases below also stays NotHave.
            if (inst != null && inst.ScenarioId == fctbl.scenarioId) {
                noded.read = inst.Read;
                switch(inst.Read)
                {
                    case QmaEnums.ScenarioStatus.Unread:    noded.state = StateType.UnRead;     break;
                    case QmaEnums.ScenarioStatus.Read:      noded.state = StateType.Read;       break;
                    case QmaEnums.ScenarioStatus.Reward:    noded.state = StateType.Reward;     break;
                }
            }
            rv.Add(noded);					
		}

        List<nodeparam_t> nodetmp = new List<nodeparam_t>();
        nodetmp.AddRange(rv);

        // FindAll keeps table order within each group, so states NotHave, Read, UnRead, Read come
        // out as Read, Read, UnRead, NotHave.
        List<nodeparam_t> notHave = nodetmp.FindAll(d => d.state == StateType.NotHave);
        List<nodeparam_t> unRead = nodetmp.FindAll(d => d.state == StateType.UnRead);
        List<nodeparam_t> read = nodetmp.FindAll(d => d.state == StateType.Read);
        List<nodeparam_t> reward = nodetmp.FindAll(d => d.state == StateType.Reward);

        rv.Clear();
        rv.AddRange(read);
        rv.AddRange(unRead);
        rv.AddRange(reward);
        rv.AddRange(notHave);
		return rv;
	}


    /// <summary>
    /// The fade coroutine is only created here; its body runs only when the code reading
    /// CoPreExitUserProcess iterates it.
    /// </summary>
    void Awake()
    {
        base.Awake();
        CoPreExitUserProcess = CoFadeOut();
    }

    /// <summary>
    /// 開始
    /// </summary>
    protected override IEnumerator Start()
    {

        // Leon is the fallback when no scene argument hashtable is passed; otherwise its "chara"
        // entry picks the character and must hold a CharaId.
        m_charaId = QmaEnums.CharaId.Leon;

		var sceneArg = userData.sceneArg as System.Collections.Hashtable;
		if (sceneArg != null) {
			m_charaId = (QmaEnums.CharaId)sceneArg ["chara"];
		}

        // Init must run before the first onClick, which builds nodes from m_fctbl, and m_NodeObj
        // must exist before it too, since resetNodeList walks it.
        Init();

        m_NodeObj = new List<GameObject>();

        //フラグメンツ一覧
        this.onClick(TabType.TabN);

        //終了
        GameObjectExtensions.Extensions.FindChildRecursively(gameObject, "Button_Back").GetComponent<Button>().onClick.AddListener(Exit);


        yield return base.Start();
        // The tutorial window opens only on the first access of this screen type.
        if (TutorialPopWindow.isFirstAccess(QmaEnums.TutorialInterruptType.StudentStory))
        {
            TutorialPopWindow tutorialUtility = new TutorialPopWindow();
            tutorialUtility.OpenWindow(QmaEnums.TutorialInterruptType.StudentStory);
        }

        yield return ScreenInfo.WaitWipe();
        ScreenInfo.WipeOut();
    }

    void resetNodeList() {
        foreach (GameObject nodeObj in m_NodeObj)
        {
            Destroy(nodeObj);
        }
        m_NodeObj.Clear();

        List<nodeparam_t> ScenarioList = createScenarioList(m_charaId,m_tabtype);
        

        m_NodeSrc.active = true;

        for (int i = 0; i < ScenarioList.Count; i++)
        {
            GameObject newNode = Object.Instantiate(m_NodeSrc);
            // Clones share the template's parent so they lay out as siblings; false keeps their
            // local layout values.
            newNode.transform.SetParent(m_NodeSrc.transform.parent, false);

            setNode(newNode, ScenarioList[i]);

            m_NodeObj.Add(newNode);
        }

        m_NodeSrc.active = false;


        // Markers are refreshed after every rebuild so they follow reads and claims.
        this.resetTabNewBatch();
    }

    /// <summary>
    /// Disables the Button component of every node so no second request or story starts while a
    /// coroutine runs; the later rebuild replaces these nodes with fresh, enabled ones.
    /// </summary>
    void AllButtonDisnabled() {
        foreach (GameObject nodeObj in m_NodeObj)
        {
            nodeObj.transform.Find("Button/Button_saisei/Button_Back").gameObject.GetComponent<Button>().enabled = false;
            nodeObj.transform.Find("Button/Button_uketori/Button_Back").gameObject.GetComponent<Button>().enabled = false;
            nodeObj.transform.Find("Button/Button_saisei_clear/Button_Back").gameObject.GetComponent<Button>().enabled = false;
        }
    }

    void resetTabNewBatch() {
        // One flag per TabType value.
        int size = System.Enum.GetNames(typeof(TabType)).Length;
        bool[] new_batchs = new bool[size];

        List<QmaScenarioInstanceData> scenarios;
        scenarios = ResponseCacheBase<ScenarioCache>.Instance.List;

        foreach (QmaScenarioInstanceData sc in scenarios) {
            // Only Fragments and Introduction scenarios whose reward is not yet claimed count;
            // open dates are not checked here.
            if ((sc.Type != QmaEnums.ScenarioType.Fragments && sc.Type != QmaEnums.ScenarioType.Introduction) ||
                sc.Read == QmaEnums.ScenarioStatus.Reward) {
                continue;
            }

            // Find returns a zeroed struct when nothing matches, so a scenario outside this
            // character's table fails the id check and is skipped.
            fctbl_t fctbl = m_fctbl.Find(x => x.scenarioId == sc.ScenarioId);
            if (fctbl.scenarioId != sc.ScenarioId) {
                continue;
            }

            int tabid = (int)fctbl.tabtype;
            // Guards the array against a rarity cast to a value past the defined tabs.
            if (tabid < 0 || size <= tabid) { continue; }

            new_batchs[tabid] = true;
        }

        for (int j = 0; j < size; j++) {
            m_tagGroupObjs[j].transform.Find("check").gameObject.active = new_batchs[j];
        }
    }

    void setNode(GameObject nodeObj,nodeparam_t nodeParam) {
        Transform trans = nodeObj.transform.Find("Button");

        TextMeshProUGUI scenarioText = trans.Find("TextMeshPro Text").gameObject.GetComponent<TextMeshProUGUI>();
        scenarioText.text = nodeParam.CharacterScenarioDetail.title;

        GameObject button_uketori = trans.Find("Button_uketori").gameObject;
        GameObject button_saisei = trans.Find("Button_saisei").gameObject;
        GameObject button_saisei_clear = trans.Find("Button_saisei_clear").gameObject;


        Button button_uketori_btn = button_uketori.transform.Find("Button_Back").gameObject.GetComponent<Button>();
        Button button_saisei_btn = button_saisei.transform.Find("Button_Back").gameObject.GetComponent<Button>();
        Button button_saisei_clear_btn = button_saisei_clear.transform.Find("Button_Back").gameObject.GetComponent<Button>();

        // Picks which of the three buttons shows: NotHave shows a disabled play button, UnRead a
        // play button, Read the reward button and Reward the replay button. Each listener captures
        // a copy of nodeParam, so CallStoryScene gets the status from build time.
        switch (nodeParam.state)
        {
            case StateType.NotHave:
                button_saisei.active = true;
                button_uketori.active = false;
                button_saisei_clear.active = false;
                button_saisei_btn.interactable = false;
                break;
            case StateType.UnRead:
                button_saisei.active = true;
                button_uketori.active = false;
                button_saisei_clear.active = false;
                button_saisei_btn.interactable = true;
                button_saisei_btn.onClick.AddListener(() =>
                {
                    CallStoryScene(nodeParam.scenarioId,nodeParam.read);
                });
                break;
            case StateType.Read:
                button_saisei.active = false;
                button_uketori.active = true;
                button_saisei_clear.active = false;
                button_uketori_btn.interactable = true;
                button_uketori_btn.onClick.AddListener(() =>
                {
                    CallGetReward(nodeParam.scenarioId);
                });
                break;
            case StateType.Reward:
                button_saisei.active = false;
                button_uketori_btn.interactable = false;
                button_saisei_clear.active = true;
                button_saisei_clear_btn.interactable = true;
                button_saisei_clear_btn.onClick.AddListener(() =>
                {
                    CallStoryScene(nodeParam.scenarioId,nodeParam.read);
                });
                break;
        }

		// キャラサムネイル
		GameObject iconholder = trans.Find ("FragmentsThumbnail_pos").gameObject;

		// Fragment entries get a fragment thumbnail; introductions, with fragment id 0, get the
		// character's thumbnail with emblems, exp gauge and equip type hidden.
		if (nodeParam.fragmentsId != 0) {
            Thumbnail.FragmentsThumbnail thumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(iconholder.transform, Thumbnail.Factory.ThumbnailSize.Normal);
			thumbnail.SetFromDetail(nodeParam.FragmentesDetail);
			thumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
            thumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;

		}else{
			//キャラサムネイル
			Thumbnail.CharacterThumbnail thumbnail = Thumbnail.Factory.CreateCharacterThumbnail(iconholder.transform);
			thumbnail.SetFromDetail(Master.CharacterAccessor.Find(nodeParam.characterId));
			thumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
			thumbnail.buttonState = Thumbnail.CharacterThumbnail.ButtonState.View;
	        thumbnail.ElementCardEmblems.Visible = false;
	        thumbnail.ElementExpGauge.Visible = false;
	        thumbnail.ElementEquipType.Visible = false; 
		}

		// 報酬
		QmaTableTypes.ScenarioRewardDetail rewardDetail = Master.ScenarioRewardAccessor.Find (nodeParam.scenarioId, 0);
		iconholder = trans.Find ("ItemThumbnail_pos").gameObject;

		// アイテム
		Thumbnail.ItemThumbnail thumbnail_item = Thumbnail.Factory.CreateItemThumbnail(iconholder.transform);
		// The reward icon is built from the master reward row found for this scenario.
		GameObject icon = Thumbnail.Factory.CreateRewardThumbnail (iconholder.transform, (QmaEnums.ItemCategory)rewardDetail.category_type, rewardDetail.category_id, (ulong)rewardDetail.exparam1, rewardDetail.num).gameObject;

        GameObject nonrewardsub = trans.Find("disable").gameObject;
        // The "disable" overlay covers only nodes the player cannot read yet.
        nonrewardsub.active = (nodeParam.state == StateType.NotHave);
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected override void Update()
    {
        base.Update();
    }

    void CallStoryScene(uint scenarioId,QmaEnums.ScenarioStatus readType)
    {
        SoundPlayer.PlaySe("SD_YES1");

        AllButtonDisnabled();

        StartCoroutine(CoStoryPlay(scenarioId,readType));
    }

    IEnumerator CoStoryPlay(uint scenarioId,QmaEnums.ScenarioStatus current_readstate)
    {
        bool bResetNode = false;

        QmaTableTypes.CharacterScenarioDetail scenarioData = Master.CharacterScenarioAccessor.Find(scenarioId);
        // Only an unread scenario sends the read request; on error a dialog shows and the
        // coroutine ends without rebuilding the list.
        if (current_readstate == QmaEnums.ScenarioStatus.Unread)
        {//シナリオを読んでいない
            ResponseCallback resScenario = new ResponseCallback();
            GameRequest.Character.ReadScenario(scenarioData.scenario_id,
                                                resScenario.Callback,
                                                null,
                                                resScenario.CloseCallback);

            yield return resScenario.CoWaitForFinish();
            if (resScenario.isError)
            {
                Dialog errorDialog = QmaRequest.CreateErrorWithoutCanvas(resScenario.response);
                errorDialog.AddButtonSetOK(null);

                yield break;
            }
        }



        //表示するシナリオフラグが立っているかチェック
        string filePath = scenarioData.script;
        // With no script the story part is skipped and only the rebuild below runs.
        if (filePath != null)
        {
            bool bStoryEnd = false;
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, true, QmaEnums.TipsType.Other);

            // The story scene is added only once the black wipe has covered the screen.
            yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

            Story.Args storyArgs = new Story.Args();
            storyArgs.characterScenarilDetail = scenarioData;
            AddSubScene("Story", storyArgs, (_userData => { bStoryEnd = true; }));

            // Waits until the Story sub-scene calls back on finish.
            yield return new WaitWhile(() => !bStoryEnd);
            
            // For a scenario that was unread, rebuilding while the screen is still black hides the
            // switch from play button to reward button.
            if (current_readstate == QmaEnums.ScenarioStatus.Unread)
            {
                resetNodeList();
                bResetNode = true;
            }



            ScreenInfo.WipeOut();
            yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

        }

        // bResetNode makes the list rebuild exactly once on each path that reaches this point.
        if (!bResetNode)
        {
            resetNodeList();
        }

        
    }

    /// <summary>
    /// 報酬受け取り
    /// </summary>
    void CallGetReward(uint scenarioId)
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        AllButtonDisnabled();

        //リワード
        StartCoroutine(CoGeRewordt(scenarioId));
    }

    /// <summary>
    /// Claims the reward for a read scenario, then rebuilds the list and shows the reward dialog if
    /// the response lists rewards.
    /// </summary>
    IEnumerator CoGeRewordt(uint scenarioId)
    {
        ResponseCallback resRewardScnario = new ResponseCallback();
        GameRequest.Character.GetScenarioReward(scenarioId, resRewardScnario.Callback, null, resRewardScnario.CloseCallback);

        yield return resRewardScnario.CoWaitForFinish();
        if (resRewardScnario.isError)
        {
            Dialog errorDialog = QmaRequest.CreateErrorWithoutCanvas(resRewardScnario.response);
            errorDialog.AddButtonSetOK(null);

            yield break;
        }

        // A success response without "result" is treated as a failure and throws.
        if( !resRewardScnario.response.Response.ContainsKey("result") ){
            throw new System.Exception("フラグメンツストーリー : リワード取得通信エラー resultが無い");
        }

        // The list is rebuilt before the dialog so the node already shows its claimed state, and
        // the footer is asked to recheck its events.
        resetNodeList();
        SingletonBehaviour<FooterMenu>.Instance.CheckEvent();

        System.Collections.IDictionary tmp_dic = resRewardScnario.response.Response["result"] as System.Collections.IDictionary;
        // Copies the result dictionary into a Hashtable for its key lookup.
        System.Collections.Hashtable resulthas = new System.Collections.Hashtable(tmp_dic);

        if (resulthas.ContainsKey("reward_list") ){
            // The flag is cleared before the dialog is created, so the wait below ends only on
            // this dialog's callback.
            rewardcallbackclr();
            bool autoDelete = true;
            RewardDialog.Instance.Create( resulthas["reward_list"], autoDelete, rewardcallback);
            yield return new WaitWhile(() => !isrewardcallback());
        }

        yield break;
    }

    
    void rewardcallback()
    {
        m_bRewardCalled = true;
    }
    
    void rewardcallbackclr()
    {
        m_bRewardCalled = false;
    }
    
    bool isrewardcallback()
    {
        return m_bRewardCalled ;
    }

    /// <summary>
    /// Shows the cursor only on the chosen tab and rebuilds the nodes for it.
    /// </summary>
    void onClick(TabType tt)
    {
        m_tabtype = tt;

        for (int i = 0; i < m_tagGroupObjs.Length; i++)
        {
            TabType tabType = (TabType)i;

            GameObject activeButton = m_tagGroupObjs[i];

            GameObject cursolImg = activeButton.transform.Find("Cursol").gameObject;
            cursolImg.active = (tabType == tt);
        }

        resetNodeList();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Init() {

        m_fctbl = new List<fctbl_t>();

        // Walks every row of the master scenario table by index and keeps valid rows for the
        // current character, so m_charaId must be set before this runs.
        for (int i = 0; i < Master.CharacterScenarioAccessor.GetDataNum(); ++i)
        {
            fctbl_t fctbl = new fctbl_t(i);
            if (!fctbl.IsValid()) { continue; }

            if (fctbl.characterId != m_charaId) { continue; }

            m_fctbl.Add(fctbl);
        }

        for (int i = 0; i < m_tagGroupObjs.Length; i++)
        {
            GameObject tagObj = m_tagGroupObjs[i];
            Button tagButton = tagObj.GetComponent<Button>();
            // tt is a fresh variable on each pass, so each tab's listener keeps its own tab.
            TabType tt = (TabType)i;
            tagButton.onClick.AddListener(()=>{
                SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
                onClick(tt);
            });
        }

    }

    public void onCheck() {
        
    }

    /// <summary>
    /// フェードアウト
    /// </summary>
    IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
    }


    /// <summary>
    /// One row of the scenario table reduced to what the list needs; scenarioId stays 0 for rows
    /// that are not used.
    /// </summary>
    struct fctbl_t
    {
        public uint fragmentsId;
        public uint scenarioId;
        public QmaEnums.CharaId characterId;
        public TabType tabtype;
        public System.DateTime open_date;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="index">読み込んだデータのインデックス</param>
        public fctbl_t(int index)
        {
            fragmentsId = 0;
            scenarioId = 0;
            characterId = QmaEnums.CharaId.Invalid;
            tabtype = TabType.TabEvent;
            open_date = default(System.DateTime);

            //character_scenario.csv読み込み
            QmaTableTypes.CharacterScenarioDetail scDetail = Master.CharacterScenarioAccessor.GetDetailByIndex(index);


            // These rows return early with scenarioId still 0, which IsValid rejects: scenario id
            // 0, types other than Introduction and Fragments, and Fragments rows without a
            // matching fragment.
            if(scDetail.scenario_id == 0){ return; }
            // Introductions keep fragment id 0 and the event tab.
            if(scDetail.type == (uint)QmaEnums.ScenarioType.Introduction)
            {
            }else if(scDetail.type == (uint)QmaEnums.ScenarioType.Fragments){
                QmaTableTypes.FragmentsDetail fragDetail = Master.FragmentsAccessor.FindFromScenarioId(scDetail.scenario_id);
                if(fragDetail.fragments_id == 0){ return; }
                

                fragmentsId = fragDetail.fragments_id;
                // Rarity maps straight onto the tab order: 0 is TabN, 3 is TabSSR, and so on.
                tabtype = (TabType)fragDetail.rarity;
            }else{
                return;
            }

            scenarioId = scDetail.scenario_id;
            characterId = (QmaEnums.CharaId)scDetail.chara_id;
            open_date = scDetail.open_date;

        }

        public bool IsValid()
        {
            return scenarioId != 0;
        }
    }
}
