/*
 * Static helpers that turn server or matching data into a BattleParty, build placeholder members,
 * and run dungeon requests. MakeMultiMemberDebug always builds four entries, and MakeDeckMember
 * pads its deck up to four with MakeDummyMember. Both pass the list to BattleParty.SetMember with
 * the local account's player id. CoCreateDungeon sends a start request (unless resuming) and then
 * a create request, reporting failure through its out parameter. CoDebugQuestClearWithDialog first
 * clears prerequisite quests recursively, then marks the target quest cleared by sending start,
 * create and result requests in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class GamePlayUtil
{
	/// <summary>
	/// Appends src to dst in order. A null src does nothing, while dst must be non-null.
	/// </summary>
	public static void AddSkillList(List<uint> dst, List<uint> src)
	{
        if (src == null)
		{
			return;
		}
		for(int i = 0;i < src.Count;++i)
		{
			dst.Add(src[i]);
		}
	}

    public static BattleParty MakeMultiMemberDebug(QmaWsGameControl wsGameControl)
    {
            var memberList = new List<BattleMemberStatus>();
            for (int i = 0; i < 4; i++)
            {
                BattleMemberStatus status;
				// A slot gets a real member only when index i exists in the channel's member list
				// and that member has published matching user data. Otherwise the slot gets a
				// dummy.
				if(i < wsGameControl.channel.memberList.memberList.Count && wsGameControl.partyMemberVariable.IsContains(QmaWsVarName.Matching.UserData, wsGameControl.channel.memberList.memberList[i].id))
				{
					//ユーザー情報があるよ
                    var member = wsGameControl.channel.memberList.memberList[i];
                    status = new BattleMemberStatus();
                    // Every field arrives as an object and goes through ToString, then uint.Parse
                    // or Enum.Parse. A missing key or a malformed value throws and aborts the
                    // whole party build.
                    var userData = wsGameControl.partyMemberVariable.Get(QmaWsVarName.Matching.UserData, member.id) as Dictionary<string, object>;
                    status.idPlayer = userData["player_id"].ToString();
                    status.idUser = uint.Parse(userData["user_id"].ToString());
                    status.comment = userData["comment"].ToString();
                    status.name = userData["name"].ToString();
                    var avatar = userData["avatar"] as Dictionary<string, object>;
                    // Enum.Parse accepts either the enum member name or its numeric value as text.
                    status.idChara = (QmaEnums.CharaId)Enum.Parse(typeof(QmaEnums.CharaId), avatar["chara_id"].ToString());
                    status.idWeapon = uint.Parse(avatar["weapon"].ToString());
                    status.idBody = uint.Parse(avatar["costume"].ToString());
                    status.idHead = uint.Parse(avatar["head"].ToString());
                    status.idFace = uint.Parse(avatar["face"].ToString());
                    status.idAcc1 = uint.Parse(avatar["acc1"].ToString());
                    status.idAcc2 = uint.Parse(avatar["acc2"].ToString());
                    var st = userData["status"] as Dictionary<string, object>;
                    status.level = uint.Parse(st["level"].ToString());
                    status.hp = uint.Parse(st["hp"].ToString());
                    status.atk = uint.Parse(st["atk"].ToString());
                    status.def = uint.Parse(st["def"].ToString());
                    status.tec = uint.Parse(st["tec"].ToString());
                    status.mnd = uint.Parse(st["mnd"].ToString());

                    status.idSpSkill = uint.Parse(st["sp_skill_id"].ToString());
                    // The chara skill list is rebuilt from master data, not taken from the
                    // payload.
                    MakeCharaSkillList(status.charaSkills, status.idChara);

                    var ws = st["weapon_skills"] as IList;
                    for (int j = 0; j < ws.Count; j++)
                    {
                        status.weaponSkills.Add(uint.Parse(ws[j].ToString()));
                    }
                    var fl = st["fragments"] as IList;
                    var fs = st["fragments_skills"] as IList;
                    // fragments and fragments_skills are parallel lists: entry j of fs holds the
                    // skill ids for fragment j. fs therefore needs at least as many entries as fl.
                    for (int j = 0; j < fl.Count; j++)
                    {
                        var fsl = fs[j] as IList;
                        BattleFragmentsSkill frag = new BattleFragmentsSkill();
                        frag.fragments_id = uint.Parse(fl[j].ToString());
                        frag.skillList = new List<uint>();
                        for (int k = 0; k < fsl.Count; k++)
                        {
                            frag.skillList.Add(uint.Parse(fsl[k].ToString()));
                        }
                        status.fragments.Add(frag);
                    }
                    status.idSpellBook = QmaEnums.QuizGenre.Nongenre;
                }
                else
                {
                    status = MakeDummyMember(i);
                    // Dummies copy hp, atk, def and tec from memberList[0], which is whatever slot
                    // 0 became, real or dummy. A dummy in slot 0 itself keeps its default stats.
                    if (memberList.Count > 0)
                    {
                        status.hp = memberList[0].hp;
                        status.atk = memberList[0].atk;
                        status.def = memberList[0].def;
                        status.tec = memberList[0].tec;
                    }
                }
                memberList.Add(status);
            }
            var party = new BattleParty();
            // The multi flag is passed as true regardless of the data.
            party.SetMember(memberList, QmaAccountFile.GetInstance().player_id, true);
            return party;
        }

    public static BattleParty MakeDeckMember(IList objDeck, bool isMulti)
    {
        List<BattleMemberStatus> memberList = new List<BattleMemberStatus>();
        for (int i = 0; i < objDeck.Count; i++)
        {
            Dictionary<string, object> objMem = objDeck[i] as Dictionary<string, object>;
            BattleMemberStatus status = new BattleMemberStatus();
            // 必要な情報はすべて引っ張る
            status.idPlayer = objMem["player_id"].ToString();
            status.idUser = uint.Parse(objMem["user_id"].ToString());
            status.comment = objMem["comment"].ToString();
            status.name = objMem["user_name"].ToString();
            status.idChara = (QmaEnums.CharaId)Enum.Parse(typeof(QmaEnums.CharaId), objMem["chara_id"].ToString());
            // Outside multi mode, the user name is replaced by the character's name from master
            // data.
            if (isMulti == false)
            {
                status.name = Master.CharacterAccessor.Find(status.idChara).name;
            }
            status.level = uint.Parse(objMem["level"].ToString());
            status.hp = uint.Parse(objMem["hp"].ToString());
            status.atk = uint.Parse(objMem["atk"].ToString());
            status.def = uint.Parse(objMem["def"].ToString());
            status.tec = uint.Parse(objMem["tec"].ToString());
            status.mnd = uint.Parse(objMem["mnd"].ToString());
            // キャラ必殺スキル
            MakeCharaSkillList(status.charaSkills, status.idChara);
            status.idSpSkill = uint.Parse(objMem["sp_skill_id"].ToString());
            // 武器
            Dictionary<string, object> wpn = objMem["weapon"] as Dictionary<string, object>;
            uint idWeapon = uint.Parse(wpn["weapon_id"].ToString());
            uint hpWpn = uint.Parse(wpn["hp"].ToString());
            uint atkWpn = uint.Parse(wpn["atk"].ToString());
            uint defWpn = uint.Parse(wpn["def"].ToString());
            uint tecWpn = uint.Parse(wpn["tec"].ToString());
            uint mndWpn = uint.Parse(wpn["mnd"].ToString());
            status.idWeapon = idWeapon;
            // Weapon stats add onto the base stats. For example, base atk 30 with weapon atk 12
            // gives 42. The fragments below add hp, atk, def and tec the same way.
            status.hp += hpWpn;
            status.atk += atkWpn;
            status.def += defWpn;
            status.tec += tecWpn;
            status.mnd += mndWpn;
            IList skill = wpn["skill"] as IList;
            for (int j = 0; j < skill.Count; j++)
            {
                Dictionary<string, object> objSkill = skill[j] as Dictionary<string, object>;
                status.weaponSkills.Add(uint.Parse(objSkill["skill_id"].ToString()));
            }
            // かけら
            IList fragments = objMem["fragments"] as IList;
            for (int j = 0; j < fragments.Count; j++)
            {
                Dictionary<string, object> frag = fragments[j] as Dictionary<string, object>;
                uint idFrag = uint.Parse(frag["fragments_id"].ToString());
                uint hpFrag = uint.Parse(frag["hp"].ToString());
                uint atkFrag = uint.Parse(frag["atk"].ToString());
                uint defFrag = uint.Parse(frag["def"].ToString());
                uint tecFrag = uint.Parse(frag["tec"].ToString());
                status.hp += hpFrag;
                status.atk += atkFrag;
                status.def += defFrag;
                status.tec += tecFrag;
                IList skillFrag = frag["skill"] as IList;
                BattleFragmentsSkill bfs = new BattleFragmentsSkill();
                bfs.fragments_id = idFrag;
                bfs.skillList = new List<uint>();
                for (int k = 0; k < skillFrag.Count; k++)
                {
                    Dictionary<string, object> fskill = skillFrag[k] as Dictionary<string, object>;
                    bfs.skillList.Add(uint.Parse(fskill["skill_id"].ToString()));
                }
                status.fragments.Add(bfs);
            }
            // アバター
            IList av = objMem["avatar"] as IList;
            EquipSet avatarEquipSet = new EquipSet();
            // Appearance ids come from EquipSet.ParseAvatar. The weapon id was already taken from
            // the weapon entry above.
            avatarEquipSet.ParseAvatar(av);
            status.idBody = avatarEquipSet.BodyId;
            status.idHead = avatarEquipSet.HeadId;
            status.idFace = avatarEquipSet.FaceId;
            status.idAcc1 = avatarEquipSet.AvtAcc1Id;
            status.idAcc2 = avatarEquipSet.AvtAcc2Id;
            status.idSpellBook = QmaEnums.QuizGenre.Nongenre;

            memberList.Add(status);
        }
        // Pads to four members. A one-entry deck adds dummies for indexes 1, 2 and 3, and each
        // dummy's character id equals its slot index.
        for (int i = objDeck.Count; i < 4; ++i)
        {
            memberList.Add(MakeDummyMember(i));
        }

        BattleParty party = new BattleParty();
        party.SetMember(memberList, QmaAccountFile.GetInstance().player_id, isMulti);
        return party;
    }

    public static BattleMemberStatus MakeDummyMember(int idx)
    {
        BattleMemberStatus ret = new BattleMemberStatus();
        // 必要な情報はすべて引っ張る
        ret.idPlayer = "000-000-00" + (idx + 1).ToString();
        ret.idUser = (uint)(idx + 9000000);
        ret.comment = "よろしくお願いします！";
        ret.name = "ダミー" + (idx + 1).ToString();
        // The character id is the slot index cast to the enum, so idx must map to a character
        // present in master data for the two lookups below.
        ret.idChara = (QmaEnums.CharaId)idx;
        ret.idWeapon = Master.CharacterAccessor.Find(ret.idChara).default_weapon_id;
        ret.idSpSkill = Master.CharacterAccessor.Find(ret.idChara).default_sp_skill_id;
        ret.idBody = 309;	// 制服
        ret.idHead = 0;
        ret.idFace = 0;
        ret.idAcc1 = 0;
        ret.idAcc2 = 0;
        // mnd and level are not set here.
        ret.hp = 500;
        ret.atk = 30;
        ret.def = 30;
        ret.tec = 30;
        return ret;
    }
    
	public static IEnumerator CoDebugQuestClearWithDialog(uint idQuest, QmaEnums.DungeonDifficulty difficulty)
	{
		// The dialog shows a message for each quest being cleared and is destroyed once the whole
		// chain has finished.
		var dlg = Dialog.Create(null);
		dlg.SetTitle("DEBUG");
		yield return CoDebugQuestClear(idQuest, difficulty, dlg);
		UnityEngine.Object.Destroy(dlg.gameObject);
	}

	private static IEnumerator CoDebugQuestClear(uint idQuest, QmaEnums.DungeonDifficulty difficulty, Dialog dlg)
	{
		// Quest id 0 ends the recursion.
		if(idQuest == 0)
		{
			yield break;
		}

		var floorDetail = Master.DungeonFloorAccessor.GetFromQuestIdDifficulty(idQuest, difficulty);
		{
			var cacheInfo = ResponseCacheBase<DungeonCache>.Instance.FindQuest(idQuest);
			// If the quest is not in the cache, the floor's prerequisite quest is cleared first
			// and then this quest is processed. A cached entry for this id that is already cleared
			// stops the work here.
			if (cacheInfo == null)
			{
				yield return CoDebugQuestClear(floorDetail.clear_quest_id, difficulty, dlg);
			}
			else
			{
				var questData = cacheInfo.GetQuestData(difficulty);
				if (questData.QuestId == idQuest && questData.Clear)
				{
					yield break;
				}
			}
		}

		{
			// Next the dungeon's prerequisite quest is cleared, looked up with the fixed first
			// argument 10100.
			var dungeonDetail = Master.WorldDungeonAccessor.Find(10100, floorDetail.dungeon_id);
			yield return CoDebugQuestClear(dungeonDetail.clear_quest_id, difficulty, dlg);
		}

		{
			var mes = "クエストID:" + idQuest + "をクリアしたことにします";
			dlg.SetMessage(mes);

			ResponseCallback cbStart = new ResponseCallback();
			GameRequest.Dungeon.Start(idQuest, difficulty, cbStart.Callback, null, cbStart.CloseCallback);
			yield return cbStart.CoWaitForFinish();
			// Each request is awaited before the next is sent. An error throws and stops the rest
			// of the chain.
			if (cbStart.isError)
			{
				throw new Exception("ダンジョン開始");
			}

			ResponseCallback cbDungeonCreate = new ResponseCallback();
			GameRequest.Dungeon.Create(cbDungeonCreate.Callback, null, cbDungeonCreate.CloseCallback);
			yield return cbDungeonCreate.CoWaitForFinish();
			if (cbDungeonCreate.isError)
			{
				throw new Exception("ダンジョン生成エラー");
			}

			ResponseCallback cbDungeonResult = new ResponseCallback();
			var eventReslt = new List<object>();
			var quizLog = string.Empty;
			var bMvp = false;
			var roomInfo = new QmaDungeonRoomInstanceData();
			roomInfo.Parse(cbDungeonCreate.responseResult);
			// Builds one entry per room: "1" for the room whose 1-based number equals the floor's
			// room_num, and "12" for every other room. With 3 rooms and room_num 3, the log is
			// "12121".
			for (int i = 0; i < roomInfo.RoomList.Count; ++i)
			{
				QmaDungeonRoomInstanceData.Room room = roomInfo.RoomList[i];
				if (i + 1 == floorDetail.room_num)
				{
					quizLog += "1";
				}
				else
				{
					quizLog += "12";
				}
			}
			// The result is sent with the room count, an empty event list and MVP false.
			GameRequest.Dungeon.Result((uint)roomInfo.RoomList.Count, eventReslt, quizLog, bMvp, cbDungeonResult.Callback, null, cbDungeonResult.CloseCallback);
			yield return cbDungeonResult.CoWaitForFinish();
			if (cbDungeonResult.isError)
			{
				throw new Exception("リザルトエラー");
			}
		}
	}

	/// <summary>
	/// Replaces the list's contents with the single feature skill from master data.
	/// </summary>
	private static void MakeCharaSkillList(List<uint> list, QmaEnums.CharaId idChara)
	{
		list.Clear();
		list.Add(Master.CharacterAccessor.Find(idChara).feature_skill_id);
	}

	public class CreateDungeonResult
	{
		public bool	isError		= false;
		public object dungeon_data = null;
		public string key		= null;
	}

	/// <summary>
	/// The caller reads result.output after the coroutine ends. It is created first, so it is
	/// non-null even when a request fails.
	/// </summary>
	public static IEnumerator CoCreateDungeon(
		uint quest_id, QmaEnums.DungeonDifficulty difficulty, CoroutineOutParameter<CreateDungeonResult> result, bool isResume = false
	)
	{
		result.output = new CreateDungeonResult();
		// When resuming, the start request is skipped and key stays null.
		if(!isResume)
		{
			ResponseCallback rStart = new ResponseCallback();
			GameRequest.Dungeon.Start(quest_id, difficulty, rStart.Callback, null, rStart.CloseCallback);
			yield return rStart.CoWaitForFinish();
			if(rStart.isError)
			{
				// On error, the error dialog is awaited before isError is set, and the create
				// request is never sent.
				yield return rStart.CoErrorDialog();
				result.output.isError = true;
				yield break;
			}

			result.output.key = rStart.responseResult["key"].ToString();
		}

		ResponseCallback rCreate = new ResponseCallback();
		GameRequest.Dungeon.Create(rCreate.Callback, null, rCreate.CloseCallback);
		yield return rCreate.CoWaitForFinish();
		if(rCreate.isError)
		{
			yield return rCreate.CoErrorDialog();
			result.output.isError = true;
			yield break;
		}
		// dungeon_data holds the raw create response for the caller to parse.
		result.output.dungeon_data = rCreate.responseResult;
	}
}
