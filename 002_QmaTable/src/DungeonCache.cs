/*
 * Mirrors quest progress from server responses in two linked views: a list of stories, each
 * holding its quests in DungeonDataList, and a flat quest list holding the same quest objects.
 * Parse applies refresh, update, add and delete sections to the stories and mirrors every change
 * into the flat list. It then recomputes the completion data from the stories. The Find methods
 * and the uniqueness and newest-quest helpers read these two lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



/// <summary>
/// ダンジョンキャッシュ
/// </summary>
public class DungeonCache : ResponseCacheBase<DungeonCache>
{
	/// <summary>
	/// クエストストーリー情報
	/// </summary>
	List<QmaDungeonInstanceStoryData> story_list = null;
	
	/// <summary>
	/// クエスト情報
	/// </summary>
	List<QmaDungeonInstanceData> quest_list = null;

	/// <summary>
	/// コンプリート情報
	/// </summary>
	QmaDungeonCompleteInstanceData complete_list = null;
	
	public List<QmaDungeonInstanceStoryData> StoryList
	{
		// StoryList and List return shallow copies; the stories and quests inside are the cached
		// objects.
		get { return new List<QmaDungeonInstanceStoryData>(this.story_list); }
	}
	
	public List<QmaDungeonInstanceData> List
	{
		get { return new List<QmaDungeonInstanceData>(this.quest_list); }
	}

	public QmaDungeonCompleteInstanceData CompleteList
	{
		get	{ return this.complete_list;}
	}
	
	public DungeonCache()
	{
	}
	
	
	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		this.story_list = new List<QmaDungeonInstanceStoryData>();
		this.quest_list = new List<QmaDungeonInstanceData>();
		this.complete_list = new QmaDungeonCompleteInstanceData ();
	}
	
	
	/// <summary>
	/// _objの情報をキャッシュに登録する
	/// </summary>
	/// <param name="_obj"></param>
	public override void Parse( object _obj )
	{
		Dictionary<string, object> data = _obj as Dictionary<string, object>;
		if (data == null) 
		{
			return;
		}
		if( data.ContainsKey( "refresh" ) )
		{
			this.story_list.Clear ();
			this.quest_list.Clear();
			IList refreshList = data[ "refresh" ] as IList;
			for (int i = 0; i < refreshList.Count; i++)
			{
				QmaDungeonInstanceStoryData newItem = new QmaDungeonInstanceStoryData();
				newItem.Parse(refreshList[ i ]);
				this.story_list.Add(newItem);
				// Each story's quests are appended to quest_list as the same objects, so both
				// views point at shared data.
				for (int t = 0; t < newItem.DungeonDataList.Count; t++) {
					this.quest_list.Add (newItem.DungeonDataList [t]);
				}
			}
		}
		if( data.ContainsKey( "update" ) )
		{
			IList updateList = data[ "update" ] as IList;
			for (int i = 0; i < updateList.Count; i++)
			{
				QmaDungeonInstanceStoryData updateItem = new QmaDungeonInstanceStoryData();
				updateItem.Parse(updateList[ i ]);
				
				// Update and delete change quests inside the matching story's
				// DungeonDataList, and apply the same change to quest_list.
				for (int j = 0; j < this.story_list.Count; j++)
				{
					if(updateItem.DungeonId != this.story_list[j].DungeonId)
					{
						continue;
					}
					
					// There is no break after a story match, so every story with this DungeonId is
					// patched; an incoming quest whose QuestId is in no matching story is not
					// inserted.
					for (int s = 0; s < updateItem.DungeonDataList.Count; s++) {
						for (int q = 0; q < this.story_list [j].DungeonDataList.Count; q++) {
							if (updateItem.DungeonDataList [s].QuestId != this.story_list [j].DungeonDataList [q].QuestId) {
								continue;
							}
							// The old quest object is located in quest_list before the story slot
							// is overwritten, so both views receive the new object.
							int questIndex = this.quest_list.IndexOf (this.story_list [j].DungeonDataList [q]);
							if (questIndex >= 0) {
								this.quest_list [questIndex] = updateItem.DungeonDataList [s];
							}
							this.story_list [j].DungeonDataList [q] = updateItem.DungeonDataList [s];
						}
					}
				}
			}
		}
		if( data.ContainsKey( "add" ) )
		{
			IList addList = data[ "add" ] as IList;
			for (int i = 0; i < addList.Count; i++)
			{
				// Add appends a whole new story even if one with the same DungeonId already
				// exists, and its quests join quest_list.
				QmaDungeonInstanceStoryData newItem = new QmaDungeonInstanceStoryData();
				newItem.Parse(addList[ i ]);
				this.story_list.Add(newItem);
				for (int t = 0; t < newItem.DungeonDataList.Count; t++) {
					this.quest_list.Add (newItem.DungeonDataList [t]);
				}
			}
		}
		
		if( data.ContainsKey( "delete" ) )
		{
			IList deleteList = data[ "delete" ] as IList;
			for (int i = 0; i < deleteList.Count; i++)
			{
				QmaDungeonInstanceStoryData deleteItem = new QmaDungeonInstanceStoryData ();
				deleteItem.Parse(deleteList[ i ]);
				
				for (int j = 0; j < this.story_list.Count; j++)
				{
					if(deleteItem.DungeonId != this.story_list[j].DungeonId)
					{
						continue;
					}

					for (int s = 0; s < deleteItem.DungeonDataList.Count; s++) {
						for (int q = 0; q < this.story_list [j].DungeonDataList.Count; q++) {
							if (deleteItem.DungeonDataList [s].QuestId != this.story_list [j].DungeonDataList [q].QuestId) {
								continue;
							}
							// Delete removes matching quests from both lists but keeps the story
							// entry, even when its quest list ends up empty.
							this.quest_list.Remove (this.story_list [j].DungeonDataList [q]);
							this.story_list [j].DungeonDataList.RemoveAt (q);
						}
					}
				}
			}
		}
		// コンプリート情報の更新
		this.complete_list.DropComplete.Clear ();
		// Runs after every non-null response, including one with none of the four sections.
		this.complete_list.Parse(this.story_list);

		
	}






	/// <summary>
	/// Returns all quests of one dungeon sorted by QuestId ascending; for ids 3 and 5 the comparer
	/// yields 3 - 5 = -2, placing 3 first.
	/// </summary>
	public List< QmaDungeonInstanceData > Find( uint _dungeonId )
	{
		List< QmaDungeonInstanceData > returnData = this.quest_list.FindAll(data => data.DungeonId==_dungeonId);
		returnData.Sort((dataA, dataB) => (int)(dataA.QuestId - dataB.QuestId));
		return returnData;
	}

	public QmaDungeonInstanceData FindQuest( uint _questId ) 
	{
		// First quest with this QuestId, or null when absent; FindStory does the same by
		// DungeonId.
		QmaDungeonInstanceData returnData = this.quest_list.Find(data => data.QuestId==_questId);
		return returnData;
	}
	
	public QmaDungeonInstanceStoryData FindStory( uint _dungeonId ) 
	{
		QmaDungeonInstanceStoryData returnData = this.story_list.Find(data => data.DungeonId == _dungeonId);
		return returnData;		
	}
	
	
	
	/// <summary>
	/// 同じダンジョンのストーリーを重複しないように納めたリストを生成
	/// </summary>
	/// <returns>The dungeon uniq list.</returns>
	public List<QmaDungeonInstanceData> GenerateDungeonUniqList()
	{
		// Keeps the first quest seen for each DungeonId in quest_list order, then sorts these
		// representatives by DungeonId ascending.
		Dictionary<uint, QmaDungeonInstanceData> dic = new Dictionary<uint, QmaDungeonInstanceData>();
		
		for (int i = 0; i < this.quest_list.Count; i++)
		{
			if (!dic.ContainsKey(this.quest_list[i].DungeonId))
			{
				dic.Add(this.quest_list[i].DungeonId, this.quest_list[i]);
			}
		}
		
		List<QmaDungeonInstanceData> list = new List<QmaDungeonInstanceData>(dic.Values.ToArray());
		list.Sort((dataA, dataB) => (int)(dataA.DungeonId - dataB.DungeonId));		
		return list;
	}
	
	
	/// <summary>
	/// 指定難易度の最も上位の開放済みクエストを求める
	/// </summary>
	public QmaDungeonInstanceData.QuestData GetNewestQuestOfDifficulty(QmaEnums.DungeonDifficulty difficulty)
	{
		// Gathers the given difficulty's quest data from every story and drops unopened entries.
		// It sorts by QuestId ascending and returns the last, which is the open quest with the
		// highest id, or the default value when none is open.
		List<QmaDungeonInstanceStoryData> storys = this.StoryList;
		List<QmaDungeonInstanceData.QuestData> questDatas = new List<QmaDungeonInstanceData.QuestData>();
		for (int i = 0; i < storys.Count; i++)
		{
			questDatas.AddRange(storys[i].GetQuestDatasFilterdDifficulty(difficulty));
		}
		
		questDatas.RemoveAll(_data => !_data.Open);
		questDatas.Sort((dataA, dataB) => (int)(dataA.QuestId - dataB.QuestId));
		
		return questDatas.LastOrDefault ();
	}
}
