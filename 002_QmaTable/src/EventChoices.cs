/*
 * Shows a question with up to four answer buttons and an optional countdown, then settles on one
 * answer. In solo play the local tap is the result. In party play, when a QmaWsGameControl is
 * given, the tap is sent through PartyMemberChoicesOneTime and members' picks appear as bubbles
 * via PartyMemberChoiceFukidashi. Update then tallies all living members once each has answered.
 * The state property reports a result only one second after the decision, and CoWaitForEnd waits
 * for it before handing the outcome and the per-member picks to the caller. When the countdown
 * expires, the preset timeout answer is tapped for the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ４択
/// </summary>
public class EventChoices : MonoBehaviour
{
    /// <summary>
    /// A pick as sent to the party: the choice, plus the milliseconds elapsed on the timer when it
    /// was made.
    /// </summary>
    struct ChoiceData
    {
        public uint timestamp;
        public ChoiceState choice;

        public ChoiceData(uint _timestamp,ChoiceState _choice)
        {
            timestamp = _timestamp;
            choice = _choice;
        }
    }

    /// <summary>
    /// Values 1 to 4 are a button index plus one, so Choice1 is index 0.
    /// </summary>
    public enum ChoiceState
    {
        None,       // 未決定
        Choice1,    // 選択肢１
        Choice2,    // 選択肢２
        Choice3,    // 選択肢３
        Choice4,    // 選択肢４
        Timeup,     // 制限時間オーバー
    }

	#region private define
	[SerializeField, ObjNullChecker.NotNull]
	private Text   		textMain;
	[Header("ボタン")]
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject[]	objChoices = new GameObject[4];
	[SerializeField, ObjNullChecker.NotNull]
	private Button[]	buttonChoices = new Button[4];
	[SerializeField, ObjNullChecker.NotNull]
	private Text[]		textChoices = new Text[4];
	[SerializeField, ObjNullChecker.NotNull]
    private Animator[]  animChoices = new Animator[4];
	[Header("タイマー")]
	[SerializeField, ObjNullChecker.NotNull]
	private GameTimer	objTimer;
	#endregion
	
	#region private params
	private string[] m_Choices;
	private float   m_TimerLimit;
    private float   m_EndTimer;
	
	private bool m_bDecide;
	private ChoiceState m_State;
	/// <summary>
	/// The answer used when the countdown runs out. A member's Timeup pick also counts as this
	/// answer.
	/// </summary>
	private ChoiceState m_SelectTimeout;
	/// <summary>
	/// This player's own tap, kept apart from m_State so that party play can wait for the tally.
	/// </summary>
	private ChoiceState m_SelectLocal;
	/// <summary>
	/// Resolved pick for each member id. The party tally fills it, and CoWaitForEnd hands it out.
	/// </summary>
	private Dictionary<string,ChoiceState> m_PartySelect = new Dictionary<string,ChoiceState>();
	
    private QmaWsGameControl    m_WsGameControl;
    private PartyMemberChoicesOneTime m_PartyChoices;
	
	private PartyMemberChoiceFukidashi m_Fukidashi;
	#endregion

    #region property
    public ChoiceState state
    {
        get
        {
            // m_EndTimer starts counting only once m_State is set, so callers see None until one
            // second after the decision.
            if (m_bDecide && m_EndTimer > 1.0f)
            {
                return m_State;
            }
            return ChoiceState.None;
        }
    }
    #endregion
	
    protected bool multiMode
    {
        get
        {
            return m_WsGameControl != null;
        }
    }

	public static EventChoices Create
	(
		Transform parent
	,	string message
	,	string[] choices
                , BattleParty party = null
                , FukidashiAnswer[] fukidashi = null
                , QmaWsGameControl wsGameControl = null
	)
	{
		// With no time limit, time 0 hides the timer, so no timeout answer is needed.
		return Create(parent, message, choices, 0, ChoiceState.None,party ,fukidashi, wsGameControl);
	}
	public static EventChoices Create
	(
		Transform parent
	,	string message
	,	string[] choices
	,	float	time
	,	ChoiceState selectTimeout
                , BattleParty party = null
                , FukidashiAnswer[] fukidashi = null
                , QmaWsGameControl wsGameControl = null
    )
	{
		GameObject objPrefab = AbUtil.CreateResourceDefault<GameObject>("Common/EventChoices.prefab");
		GameObject obj = Instantiate<GameObject>(objPrefab);
		EventChoices item = obj.GetComponent<EventChoices>();
		obj.transform.SetParent(parent, false);
		item.Setup(message, choices, time, selectTimeout,fukidashi,party ,wsGameControl);
		return item;
	}

	public System.Collections.IEnumerator CoWaitForEnd( bool bDestroySelf, CoroutineOutParameter<ChoiceState> output, CoroutineOutParameter<Dictionary<string,ChoiceState>> ptChoiceState )
	{
		// Polls once per frame until state leaves None, which is at least one second after the
		// answer is settled.
		yield return new WaitWhile(() => state == ChoiceState.None);

		if ( ptChoiceState != null )
		{
			// The dictionary itself is handed over, not a copy.
			ptChoiceState.output = m_PartySelect;
		}
		if ( output != null )
		{
			output.output = state;
		}
		if ( bDestroySelf )
		{
			Destroy(gameObject);
		}
		// The last yielded value is the decided answer, for callers that read the coroutine's
		// Current.
		yield return state;
	}

	private void Setup(string message, string[] choices, float time, ChoiceState selectTimeout,FukidashiAnswer[] fukidashi,BattleParty party,QmaWsGameControl wsGameControl)
	{
		m_Choices = choices;
		textMain.text = message;
		// textChoices holds four entries, so choices is expected to have at most four.
		for ( int i = 0; i < choices.Length; ++i )
		{
			textChoices[i].text = choices[i];
		}
		// Every button gets a listener, but the slots past choices.Length are hidden just below.
		// For example, three choices hide slot 3.
		for ( int i = 0; i < buttonChoices.Length; ++i )
		{
            var action = new IngameChatAction<int>(OnClick, i);
			buttonChoices[i].onClick.AddListener(action.OnAction);
		}
		for ( int i = choices.Length; i < textChoices.Length; ++i )
		{
			objChoices[i].SetActive(false);
		}
		
		m_TimerLimit = time;
        m_EndTimer = 0;
		// A zero limit hides the timer. Otherwise Timeup runs when the timer expires.
		if ( m_TimerLimit == 0 )
		{
			objTimer.gameObject.SetActive(false);
		}
		else
		{
			objTimer.Set(m_TimerLimit);
			objTimer.TimeoutEvent = Timeup;
			objTimer.Play();
		}

		m_bDecide = false;
		m_State = ChoiceState.None;
		m_SelectTimeout = selectTimeout;
		m_SelectLocal = ChoiceState.None;
        m_WsGameControl = wsGameControl;
        // The party helpers are created only in party play, and multiMode checks the same field.
        if( m_WsGameControl != null)
        {
	        m_PartyChoices = new PartyMemberChoicesOneTime();
	        m_PartyChoices.Setup(m_WsGameControl, QmaWsVarName.RoomEvent.Choices);
	        m_Fukidashi = new PartyMemberChoiceFukidashi();
			m_Fukidashi.Setup( m_PartyChoices, fukidashi, m_WsGameControl.channel.memberList, party, new PartyMemberChoiceFukidashi.ParseCallback(ParseChoiceCallback), false );
        }
		
		// With a time limit, the timeout answer must be Choice1 to Choice4, because Timeup turns
		// it into a button index.
		if ( m_TimerLimit != 0 && m_SelectTimeout != ChoiceState.Choice1 && m_SelectTimeout != ChoiceState.Choice2 && m_SelectTimeout != ChoiceState.Choice3 && m_SelectTimeout != ChoiceState.Choice4 )
		{
			throw new System.ArgumentException(string.Empty);
		}
	}
	
	/// <summary>
	/// Turns a member's raw pick into answer text for the bubbles. Timeup counts as the timeout
	/// answer. Anything still outside Choice1 to Choice4, such as Timeup with no timeout answer,
	/// gives an empty string.
	/// </summary>
	private string ParseChoiceCallback( object data )
	{
		var cdata = ParseData( data );
		var choice = cdata.choice;
		if ( choice == ChoiceState.Timeup )
		{
			choice = m_SelectTimeout;
		}
		if ( choice < ChoiceState.Choice1 || choice > ChoiceState.Choice4 )
		{
			return string.Empty;
		}
		return ChoiceString(choice);
	}

    private void OnClick(int idx)
    {
		SoundPlayer.PlaySe("SD_OK");
		animChoices[idx].SetTrigger("Choice");
        for( int i=0; i<buttonChoices.Length; ++i )
        {
			if ( i == idx ){ continue; }
			buttonChoices[i].enabled = false;
        }
		// Converts the button index to an answer: index 0 is Choice1 and index 3 is Choice4.
		m_SelectLocal = (ChoiceState)(1+idx);
        // In party play, m_State stays None until Update tallies everyone, and the loading overlay
        // covers the wait.
        if( multiMode )
        {
			QmaWsPartyMemberVariable pmv = m_WsGameControl.partyMemberVariable;
            var senddata = MakeSendData(MakeChoiceData(m_SelectLocal));
	        m_PartyChoices.SetChoices(senddata);
	        m_Fukidashi.SetMyMessage(ChoiceString(m_SelectLocal));

            SingletonBehaviour<Loading>.Instance.SetText(Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_MEMBER"));
            SingletonBehaviour<Loading>.Instance.Show("EventChoices", false);
			ScreenInfo.SetActiveGuardFilter(false);
		}
		else
		{
			// Solo play settles immediately.
			m_State = m_SelectLocal;
		}
		objTimer.Stop();
		m_bDecide = true;
	}

	// Use this for initialization
	private void Start () 
	{
		SoundPlayer.PlaySe("SD_START");
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// Counts the time since the decision, which feeds the one-second delay in state.
		if( m_State != ChoiceState.None )
		{
        	m_EndTimer += Time.deltaTime;
		}

        if (multiMode)
        {
            QmaWampMemberList memberList = m_WsGameControl.channel.memberList;
            QmaWsPartyMemberVariable pmv = m_WsGameControl.partyMemberVariable;
			
			// True once every living member has a pick in m_PartyChoices. For those members, the
			// GetChoices calls below then return entries.
			bool bFinish = m_PartyChoices.IsChoiceAligned();


            if ( m_WsGameControl.channel.eventRouter.connection.socketState != WebSocketSharp.WebSocketState.Closed )
			{
				m_Fukidashi.Update();
			}
           
            // With the socket closed, the tally is dropped and the local tap becomes the result,
            // rewritten every frame.
            if ( m_WsGameControl.channel.eventRouter.connection.socketState == WebSocketSharp.WebSocketState.Closed )
			{
				m_State = m_SelectLocal;
				SingletonBehaviour<Loading>.Instance.Hide("EventChoices", true);
			}
			else if ( bFinish && m_State == ChoiceState.None )
			{
				// 集計
                uint[] choicesCount = new uint[4];
                uint[] timestampTop = new uint[4];
                for (int i = 0; i < timestampTop.Length; ++i)
                {
                    choicesCount[i] = 0;
                    timestampTop[i] = 0;
                }
                // The choice with the most votes wins. A tie goes to the choice whose earliest
                // pick has the smaller timestamp. For example, if A picks Choice2 at 3000 ms and B
                // picks Choice1 at 1500 ms, each has one vote and Choice1 wins on time. If C then
                // picks Choice2 at 4000 ms, Choice2 has two votes and wins.
                ChoiceState decideState = ChoiceState.None;
                uint decideCount = 0;
                uint decideTime = 0;
                
                for ( int i = 0; i < memberList.memberList.Count; ++i )
				{
					string id = memberList.memberList[i].id;
					ChoiceState memberState = ChoiceState.None;
					// Dead members are neither counted nor recorded in m_PartySelect.
					if ( memberList.memberList[i].bAlive )
					{
						// ここから取り出す
						var cdata = ParseData( m_PartyChoices.GetChoices(id).choice );
						var state = cdata.choice;
						// A timed-out member counts as the preset timeout answer.
						if ( state == ChoiceState.Timeup )
						{
							state = m_SelectTimeout;
						}
						memberState = state;
						int ichoice = ((int)state) - 1;
						if ( ichoice >= 0 && ichoice < choicesCount.Length )
						{
							++choicesCount[ichoice];
							// A stored 0 is treated as empty, so the first pick of each choice
							// fills the slot and later picks replace it only with a smaller
							// timestamp.
							if ( timestampTop[ichoice] == 0 || timestampTop[ichoice] > cdata.timestamp )
							{
								timestampTop[ichoice] = cdata.timestamp;
							}
							if ( decideCount < choicesCount[ichoice] )
							{
								decideState = state;
								decideCount = choicesCount[ichoice];
		                        decideTime = timestampTop[ichoice];
		                    }
		                    else if (decideCount == choicesCount[ichoice] && decideTime > timestampTop[ichoice])
		                    {
								decideState = state;
								decideCount = choicesCount[ichoice];
		                        decideTime = timestampTop[ichoice];
		                    }
						}
					}
					if ( memberState == ChoiceState.None )
					{
						continue;
					}
                    if ( m_PartySelect.ContainsKey(id) )
					{
						// Each id gets that member's own pick.
						m_PartySelect[id] = memberState;
					}
					else
					{
						m_PartySelect.Add(id, memberState);
					}
                }
                m_State = decideState;
				// Marks the bubbles whose text matches the winning answer.
				m_Fukidashi.SetCheckmark(ChoiceString(m_State));
                SingletonBehaviour<Loading>.Instance.Hide("EventChoices", true);
            }
		}
	}

	private void OnDisable()
	{
		// Bubbles exist only in party play.
		if( multiMode )
		{
			m_Fukidashi.Close();
		}
	}

	private void Timeup()
	{
		// Taps the button of the timeout answer, so Choice3 taps index 2 and a timeout follows the
		// same path as a tap.
		OnClick((int)m_SelectTimeout - 1);
	}
	private ChoiceData MakeChoiceData(ChoiceState choice)
	{
        // Converts elapsed seconds to whole milliseconds, so 2.3456 s gives 2345.
        uint time = (uint)Mathf.Floor(objTimer.ElapsedTime * 1000);

        return new ChoiceData(time, choice);
	}
	private QmaHashtable MakeSendData(ChoiceData cdata)
	{
        QmaHashtable sendData = new QmaHashtable();
        // The keys select and time are the ones ParseData reads back.
        sendData.AddHashValue("select", cdata.choice);
        sendData.AddHashValue("time", cdata.timestamp);
        return sendData;
	}
    private ChoiceData ParseData(object obj)
    {
        // Expects a dictionary holding select and time. The select value may be an enum name or a
        // number.
        var sendData = obj as Dictionary<string, object>;
        ChoiceState choice;
        // Unparsable text, or a value outside Choice1 to Timeup such as None or 7, becomes Timeup.
        if (!Enum.TryParse<ChoiceState>(sendData["select"].ToString(), out choice)
            || choice < ChoiceState.Choice1 || choice > ChoiceState.Timeup)
        {
            choice = ChoiceState.Timeup;
        }
        // The time must parse as a uint.
        uint time = uint.Parse(sendData["time"].ToString());
        return new ChoiceData(time, choice);
    }
    private string ChoiceString(ChoiceState choice)
	{
		// Only Choice1 to Choice4 have answer text. Any other state throws.
		if ( choice >= ChoiceState.Choice1 && choice <= ChoiceState.Choice4 )
		{
			int idx = ((int)choice) - 1;
			return m_Choices[idx];
		}
		else
		{
			throw new ArgumentException();
		}
	}
}
