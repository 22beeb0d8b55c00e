using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Characters
{
	public class AvatarTests : GamePlay.GamePlayTest
	{
		/// <summary>A cap and a cloak make the load wait for the character's hair parts (x_head_def): the stage's load still finishes, with the cap on its joint and the plain hair shown.</summary>
		[Fact]
		public void AMemberWearingACapAndACloak_FinishesItsLoad_WithThePlainHairShown()
		{
			Player.Characters[0]["avatar"] = new List<object> { new Dictionary<string, object> { ["set_pos"] = 1L, ["avatar_id"] = 101L }, new Dictionary<string, object> { ["set_pos"] = 4L, ["avatar_id"] = 201L } };
			Send(f => GameRequest.User.GetUserData(f, null, null));
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			var stop = Find<GameStopManager>();
			Until(() => Get<System.Collections.IDictionary>(stop, "m_WorkList").Count == 4, 20, false);
			var leon = Find<GamePlayStage>().GetBattlePlayerFromOriginIndex(0);
			Assert.Equal(QmaEnums.CharaId.Leon, leon.idChara);
			Assert.Equal(1101u, Get<uint>(leon, "m_AcidAccHead0"));
			Assert.True(Get<GameObject>(leon, "m_ObjHead_Def").activeSelf);
			Assert.False(Get<GameObject>(leon, "m_ObjHead_Coverd1").activeSelf);
			Assert.False(Get<GameObject>(leon, "m_ObjHead_Coverd2").activeSelf);
		}
	}
}
