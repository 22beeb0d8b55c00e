/*
 * Holds the current quiz search settings and the last quiz node picked, in one lazily created
 * shared instance. An Initialize overload or a Chou variant sets genre, difficulty, type and mode
 * indices, and most of them clear the previous node. Search then picks one XML resource from those
 * settings. Load parses that resource, chooses one quiz element and pushes its ID to QuizHistory.
 * GetQuizData and GetQuizID hand the result to the quiz scenes. Initialize(XmlNode) and
 * InitializeTutorial skip the search by storing a given node directly. Further helpers read a quiz
 * list from a file and look nodes up by type or ID.
 */
using UnityEngine;
using System.Text; // StringBuilder
using System.Xml;
using System.IO;
using System;
using System.Collections.Generic;


/// <summary>
/// クイズ検索ロジック
/// singleton
/// </summary>
public class QuizSearch
{
	//------------------------------------------------------------
	// static fields
	//------------------------------------------------------------
	// クイズ
	private static string strQuizDataPath = "QuizData/";

	/// <summary>
	/// Resource path used by InitializeTutorial when no node list is passed.
	/// </summary>
	public static string TUTORIAL_QUIZ_XML = strQuizDataPath + "quiztutorial.xml";

    // singleton
    private static QuizSearch mInstance;

	//------------------------------------------------------------
	// public classes
	//------------------------------------------------------------
	[Serializable]
	public struct QuizListData
	{
		public int QuizID;
		public string FileName;
		public int FileIndex;
	}

	//------------------------------------------------------------
	// public enums
	//------------------------------------------------------------
	/** クイズ難易度 */
	public enum DIFFICULTY
	{
		VERY_EASY = 1,
		EASY = 2,
		MIDDLE = 3,
		HARD = 4,
		EXPERT = 5,
        MAX = 6
	}

	/** イベントクイズパターン */
	public enum EventQuizPattern
	{
		Normal = 0,
		Tarai,
		Arrow
	};

	//------------------------------------------------------------
	// private fields
	//------------------------------------------------------------
    private XmlNode nodeQuiz;
    /// <summary>
    /// Any value other than Normal makes Search load an event file and makes Load choose among the
    /// entries whose event_type equals eventType.
    /// </summary>
    private EventQuizPattern evtQuizPtn;

	//------------------------------------------------------------
	// public fields
	//------------------------------------------------------------
    public QmaEnums.QuizGenre quizGenre; // ジャンル
	public QmaEnums.QuizType  quizType; // クイズタイプ
    public DIFFICULTY         quizDifficulty; // クイズ難易度
    public int                eventType; // イベントタイプ

	// ちょうたつの投稿クイズ確認のときにつかう
	public int iIsChoutatou = -1 ;
	//※CH1完成
    public int iIsKinjichi = -1 ;
	// ※CH2直し
    public int iIsChoshiwake = -1 ;

    public int easy_kakuritsu = 30;

	//------------------------------------------------------------
	// protected fields
	//------------------------------------------------------------
    protected int iQuizID = -1;
    private int iFileIndex = -1;

	//------------------------------------------------------------
	// private methods
	//------------------------------------------------------------

	/// <summary>
    /// プライベートコンストラクタ
	/// </summary>
    private QuizSearch()
	{
    }

	//------------------------------------------------------------
	// public property
	//------------------------------------------------------------
    /// <summary>
    /// singletonアクセサ
    /// </summary>
    public static QuizSearch Instance
    {
        get
        {
            // Created on first access; every later caller shares the same instance and its
            // settings.
            if (mInstance == null)
            {
                mInstance = new QuizSearch();
            }
            return mInstance;
        }
    }
    //------------------------------------------------------------
	// public methods
	//------------------------------------------------------------

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="genre">ジャンル</param>
	/// <param name="difficulty">難易度</param>
	/// <param name="type">タイプ</param>
    public void Initialize(QmaEnums.QuizGenre genre,DIFFICULTY difficulty,QmaEnums.QuizType type)
	{
        // Each overload resets the event pattern, the three Chou indices and the file index, so a
        // setting left over from the previous quiz cannot steer the branch choice in Search and
        // Load.
        quizGenre = genre;
        quizDifficulty = difficulty;
		quizType       = type;

        eventType = 0;

        iIsChoutatou = -1;
        iIsKinjichi = -1 ;
        iIsChoshiwake = -1 ;
        nodeQuiz = null;

        iQuizID    = -1;
        iFileIndex = -1;

        evtQuizPtn = EventQuizPattern.Normal;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="isChoutatou">ちょうたつのクイズ番号</param>
	public void InitializeChoutatou(int isChoutatou)
	{
		// GenreType は未使用のはず
        quizGenre = QmaEnums.QuizGenre.Nongenre;
        quizDifficulty = DIFFICULTY.VERY_EASY;
		quizType       = QmaEnums.QuizType.Choutatou;
        
        eventType = 0;

        // Any value of 0 or more makes Search load CHOUTATOU1; in Load, values 1-24 pick entry
        // n-1, values above 24 pick entry 0, and 0 draws an entry at random.
        iIsChoutatou = isChoutatou;
        iIsKinjichi = -1 ;
        iIsChoshiwake = -1 ;
        nodeQuiz = null;
        
        iQuizID    = -1;
        iFileIndex = -1;

        evtQuizPtn = EventQuizPattern.Normal;
		
	}
	public void InitializeChouGroupwake(int iChoshiwake)
	{
		// GenreType は未使用のはず
		this.quizGenre = QmaEnums.QuizGenre.Nongenre;
		this.quizDifficulty = DIFFICULTY.VERY_EASY;
		this.quizType       = QmaEnums.QuizType.Choushiwake;
		
		this.eventType = 0;
		
		this.iIsChoutatou = -1;
		this.iIsKinjichi = -1 ;
		this.iIsChoshiwake = iChoshiwake ;
		this.nodeQuiz = null;
		
		this.iQuizID    = -1;
		this.iFileIndex = -1;
		
        this.evtQuizPtn = EventQuizPattern.Normal;
		
	}
	public void InitializeChouKinjichi(int isKinjichi)
	{
		// GenreType は未使用のはず
        quizGenre = QmaEnums.QuizGenre.Nongenre;
        quizDifficulty = DIFFICULTY.VERY_EASY;
		quizType       = QmaEnums.QuizType.Choukinjichi;
		
		eventType = 0;
		
        iIsChoutatou = -1;
        iIsKinjichi = isKinjichi ;
        iIsChoshiwake = -1 ;
		nodeQuiz = null;
		
		iQuizID    = -1;
		iFileIndex = -1;
		
        evtQuizPtn = EventQuizPattern.Normal;
    }

	/// <summary>
	/// 初期化、指定したXMLを使う
	/// </summary>
	/// <param name="node">ノード</param>
	public void Initialize(XmlNode node)
	{
		// ID and genre come from the node's quiz_id and genre elements, and Enum.Parse needs the
		// genre text to match a QuizGenre name or number; quizType, quizDifficulty and eventType
		// keep their earlier values.
		iQuizID        = int.Parse(node.SelectSingleNode("quiz_id").InnerText);
		quizGenre      = (QmaEnums.QuizGenre)Enum.Parse( typeof(QmaEnums.QuizGenre), node.SelectSingleNode("genre").InnerText );

		// GetQuizData returns this node directly, so no Search or Load is needed afterwards.
		nodeQuiz       = node;
        
        iFileIndex = -1;

        iIsChoutatou = -1;
        iIsKinjichi = -1 ;
        iIsChoshiwake = -1 ;

        evtQuizPtn = EventQuizPattern.Normal;
    }

    /// <summary>
    /// 初期化、 イベントクイズ
    /// </summary>
    /// <param name="evtPtn">イベントクイズパターン</param>
    /// <param name="evtType">イベントタイプ</param>
    public void Initialize(EventQuizPattern  evtPtn, int evtType)
    {
        // GenreType は未使用のはず
        quizGenre      = QmaEnums.QuizGenre.Nongenre;
        quizDifficulty = DIFFICULTY.VERY_EASY;
        eventType      = evtType;

        iIsChoutatou = -1;
        iIsKinjichi = -1;
        iIsChoshiwake = -1;
        nodeQuiz = null;

        iQuizID = -1;
        iFileIndex = -1;

        evtQuizPtn = evtPtn;
    }

	/// <summary>
	/// ジャンル取得
	/// </summary>
	/// <returns>ジャンル</returns>
	public QmaEnums.QuizGenre GetGenre()
	{
		return quizGenre;
    }

	/// <summary>
	/// クイズ種類セット
	/// アイテム発動場所でクイズの難易度を決めるためAttackControllerで設定するクイズ用
	/// </summary>
	/// <param name="type">ジャンル</param>
	public void SetQuizType(QmaEnums.QuizType type)
	{
		quizType = type;
	}

    /// <summary>
    /// ファイル検索
    /// </summary>
    public TextAsset Search()
    {
		TextAsset ret = SearchGenreAndQuizType();

        return ret;
    }

	/// <summary>
	/// ファイル検索、 ジャンルとタイプ指定
	/// </summary>
	public TextAsset SearchGenreAndQuizType()
	{
		// ジャンル
		if(this.quizGenre == QmaEnums.QuizGenre.Nongenre) {
			// Integer Range(1, 8) yields 1 to 7; the drawn genre is stored, so GetGenre reports it
			// later.
			this.quizGenre = (QmaEnums.QuizGenre)UnityEngine.Random.Range(1, 8);	// nongenre は排除
		}

		// 難易度
		int quizDifficulty = (int)this.quizDifficulty;

		TextAsset quizData = null;

		// イベントクイズ
		if (this.evtQuizPtn != EventQuizPattern.Normal) {
			// Branches are tried in order: event pattern, then the choutatou, kinjichi and
			// choshiwake indices, then the regular file; the first one that applies decides the
			// file.
			switch (this.evtQuizPtn) {
			case EventQuizPattern.Tarai 	://ネズミタライのみだから分岐消し
				quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+"TARAI.xml");
				break;
			case EventQuizPattern.Arrow:
				quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+"ARROW.xml");
				break;
			default:
				break;
			}
		}
		// ちょうたつ
		else if( this.iIsChoutatou >= 0 ){

			quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+"CHOUTATOU1.xml");
		}
		// ※CH1
		else if( this.iIsKinjichi >= 0 ){
			
			quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+"KINJICHI.xml");
            
		}
		// ※CH2
		else if( this.iIsChoshiwake >= 0 ){
			
			quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+"CHOSHIWAKE.xml");
		}else {
			// 定型クイズ
		    if ((int)this.quizType - 1 < 10){
			    QmaEnums.QuizGenre searchGenre = QmaEnums.QuizGenre.Anime;
                quizDifficulty = 0;
				// Here the local difficulty is set to 0 and the genre part is always Anime's
				// number, so only quizType changes the name; for types up to 10 a 0 pads type-1,
				// e.g. type 3 gives Anime's number followed by 0210.xml.
				quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+( (int)searchGenre ) + "0" + (int)( this.quizType - 1 )  + "1" + quizDifficulty + ".xml");
		    } else {
			    // 添削クイズ
			    QmaEnums.QuizGenre searchGenre = QmaEnums.QuizGenre.Anime;
                quizDifficulty = 0;
				// From type 11 on, type-1 is written without padding, e.g. type 12 gives Anime's
				// number followed by 1110.xml.
				quizData = AbUtil.CreateResourceDefault<TextAsset>(strQuizDataPath+( (int)searchGenre ) + ( (int)( this.quizType - 1 ) ) + "1" + quizDifficulty + ".xml");
			}
		}
		return quizData;
	}

	/// <summary>
	/// ファイル読み込み
    /// singletonのためにさらに細かい単位で問題個別の読み込みはできない
    /// ただし output の引数に擬似的に１回かぎりの出題問題を渡すだけならば可能
	/// </summary>
	/// <param name="quizData">TextAsset</param>
    /// <param name="rand">System.Random</param>
    public XmlNode Load(TextAsset quizData, System.Random rand = null)
	{
		// A missing resource returns null and leaves nodeQuiz and iQuizID unchanged.
		if (quizData == null) {
			return null;
		}

		XmlDocument doc = new XmlDocument();
		// With no resolver, external references in the XML are not fetched.
		doc.XmlResolver = null;
		doc.Load( new StringReader(quizData.text) );

		XmlNode nodelistRoot = doc.SelectSingleNode("quizdata/num");
		// The entry count comes from quizdata/num, not from the number of quiz elements, and it
		// bounds the random draw below.
		int     num          = int.Parse(nodelistRoot.InnerText);
		XmlNodeList nodelist = doc.SelectNodes("quizdata/quiz");

		int idx  = 0;
		// IDは30000～39999(4桁×数字=5桁)
		int quiz_id = 0;
		bool bIsQuizUsed = false;
		
        // Event mode picks among matching entries, a choutatou index above 0 picks a fixed entry,
        // and otherwise an unused entry is drawn; the first two branches never read quiz_id, so 0
        // is stored as the ID and pushed to the history.
        if (this.evtQuizPtn != EventQuizPattern.Normal) {
            List<int> evtNums = new List<int>();
            
            for(int i = 0; i < nodelist.Count; i++){
                if (eventType == int.Parse(nodelist[i].SelectSingleNode("event_type").InnerText)) {
                    evtNums.Add(i);
                }
            }

            // At least one entry must match eventType, or indexing the empty list throws; without
            // rand the first match is always used.
            if (rand != null) {
                idx = evtNums[rand.Next(0, evtNums.Count)];
            } else {
                idx = evtNums[0];
            }
        } else if( this.iIsChoutatou > 0){
            // ちょうたつの掲載クイズの場合(指定したクイズファイル)
            if(this.iIsChoutatou > 0 && this.iIsChoutatou <= 24){
                // １番以外の番号クイズは掲載クイズを指定する番号により表示する
                idx = this.iIsChoutatou - 1;
            } else {
                // ちょうたつの新規クイズの場合(0番のクイズファイル)
                idx = 0;
            }
		} else if (this.iFileIndex == -1)
		{
            // With choutatou index 0, num drops by one, so the draw covers indices 0 to num-2.
            if( iIsChoutatou == 0){
                // ちょうたつの新規クイズ番号のときは0番のみ使用する
                num = num - 1 ; 
            } 

			//クイズがまだ出題されてない時はランダム出題
			do{
                // Draws again while QuizHistory.Check reports the ID, so at least one entry in
                // range must pass the check for the loop to end.
                idx = UnityEngine.Random.Range(0, num);
	            quiz_id = int.Parse(nodelist[idx].SelectSingleNode("quiz_id").InnerText);
				bIsQuizUsed = QuizHistory.Check(quiz_id);
			}while(bIsQuizUsed);
		}
		else
		{
			idx = this.iFileIndex;
            quiz_id = int.Parse(nodelist[idx].SelectSingleNode("quiz_id").InnerText);
        }
		nodeQuiz = nodelist[idx];

		// Pushes the ID that later draws test with QuizHistory.Check.
		QuizHistory.Push(quiz_id);
		this.iQuizID = quiz_id;
        return nodeQuiz;
	}

	/// <summary>
	/// クイズデータ取得
	/// </summary>
	/// <returns>クイズノード</returns>
	public XmlNode GetQuizData()
	{
		return nodeQuiz;
    }

	/// <summary>
	/// クイズIDを返す
	/// </summary>
	/// <returns>quizId</returns>
	public int GetQuizID()
	{
		return iQuizID;
	}

	/// <summary>
	/// Quizファイルからタイプ指定で取得
	/// パクテキアー用
	/// </summary>
	/// <returns>XmlNode</returns>
	/// <param name="qtype">Qtype.</param>
	/// <param name="nodelist">XmlNodeList</param>
	public XmlNode GetQuizNodeByType(QmaEnums.QuizType qtype, XmlNodeList nodelist)
	{
		
		// Returns the first entry whose numeric type equals the enum value, or null when none
		// matches.
		for(int i = 0; i < nodelist.Count; i++){
			int type = int.Parse( nodelist[i].SelectSingleNode("type").InnerText );
			if ((int)qtype == type) {
				return nodelist[i];
			}
		}
		// 見つからなかった場合
		return null;
	}

	/// <summary>
	/// Quizファイルから番号指定で取得
	/// パクテキアー用
	/// </summary>
	/// <returns>XmlNode</returns>
	/// <param name="id">quiz_id</param>
	/// <param name="nodelist">XmlNodeList</param>
	public XmlNode GetQuizNodeByID(int id, XmlNodeList nodelist)
	{
		
		// Linear search by quiz_id; the first match wins, and null means there was no match.
		for(int i = 0; i < nodelist.Count; i++){
			int quizid = int.Parse( nodelist[i].SelectSingleNode("quiz_id").InnerText );
			if (id == quizid) {
				return nodelist[i];
			}
		}
		// 見つからなかった場合
		return null;
	}

	/// <summary>
	///  quiz XmlNodeListを返す
	/// </summary>
	/// <returns>XmlNodeList</returns>
	/// <param name="filepath">Filepath.</param>
	public XmlNodeList LoadQuizeNodeList(string filepath)
	{	
		TextAsset quizData = AbUtil.CreateResourceDefault<TextAsset>(filepath);
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;

		// Parsed like Load, without a resolver, but the num count is not read and the whole quiz
		// element list is returned.
		doc.Load( new StringReader(quizData.text) );
		
		XmlNodeList nodelist = doc.SelectNodes("quizdata/quiz");
		return nodelist;
	}

	/// <summary>
	///  チュートリアル 初期化設定
	/// </summary>
	/// <param name="TutorialBattleNo">TutorialBattleNo</param>
	/// <param name="nodelist">nodelist</param>
	public void InitializeTutorial(int TutorialBattleNo, XmlNodeList nodelist=null)
	{
		if(nodelist == null){
			nodelist = LoadQuizeNodeList(TUTORIAL_QUIZ_XML);
		}
		// A battle number with no matching quiz_id yields null, and Initialize then fails on the
		// null node.
		XmlNode quiznode = GetQuizNodeByID(TutorialBattleNo,nodelist);
		Initialize(quiznode);
	}
}
