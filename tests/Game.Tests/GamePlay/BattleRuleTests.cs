/*
 * Checks damage and continue rules on fixed stats: each test departs on quest 1 with every
 * character given one attack, defence and HP value, waits for the first OX quiz, then calls the
 * battle's damage routines or continue requests directly.
 */
using System.Linq;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class BattleRuleTests : GamePlayTest
	{
		BattleStdCommon Battle(long atk, long def, long hp)
		{
			foreach (var ch in Player.Characters) { ch["atk"] = atk; ch["def"] = def; ch["hp"] = hp; ch["tec"] = 600L; }
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => Find<QuizOX>() != null);
			return Find<BattleStdCommon>();
		}

		static uint Send(BattleStdCommon b, MemberParamUpData up, int emblemBonus = 0, ActivationSkillList skills = null)
		{
			var bonus = new BattleEmblemBonus();
			bonus.Clear();
			bonus.AddBonus(b.GetEnemyEmblem(), emblemBonus);
			// A critical probability of 1000 forces a critical, so each expected value below
			// includes the 1280‰ critical scale.
			up.critical_prob = 1000;
			var hit = b.CalcSendDamageSingle(0, bonus, skills ?? new ActivationSkillList(), up);
			Assert.True(hit.bCritical);
			return hit.damage;
		}

		[Fact]
		public void PartyHit_IsAtkLessDef_ScaledByCriticalAndEmblem_ThenDamageUpsAndEarlyBonus_PreemptCappedAtATenthOfMaxHp()
		{
			var b = Battle(200, 10, 1000);
			// 200 attack less the enemy's defence of 5 (def_ignore gives the full 200) is 195;
			// ×1280/1000 truncates to 249.
			Assert.Equal(195u * 1280 / 1000, Send(b, new MemberParamUpData()));
			Assert.Equal(200u * 1280 / 1000, Send(b, new MemberParamUpData { def_ignore = true }));
			Assert.Equal(195u * 1280 / 1000 * 1500 / 1000, Send(b, new MemberParamUpData(), 500));
			// 200 + 50% + 20 = 320, less 5 is 315; the critical makes it 403, then +10% and +5
			// give 448, and the 0.1 early bonus adds 44 for 492.
			uint crit = 315u * 1280 / 1000, calc = crit + crit * 100 / 1000 + 5;
			Assert.Equal(calc + calc / 10, Send(b, new MemberParamUpData { atk_per = 500, atk_fix = 20, dmg_per = 100, dmg_fix = 5, ealry_answer_bonus = 0.1f }));
			// 200 − 195 = 5, and the enemy's 5 defence brings it to 0, which is floored at 1.
			Assert.Equal(1u, Send(b, new MemberParamUpData { atk_fix = -195 }));
			var preempt = new ActivationSkillList();
			preempt.Add(new BattleSkillInfo { condition = QmaEnums.SkillConditionType.Start, effect_type = QmaEnums.SkillEffectType.Attack });
			// A start-condition attack skill is expected to deal 10, written as 100 / 10.
			Assert.Equal(100u / 10, Send(b, new MemberParamUpData(), 0, preempt));
		}

		[Fact]
		public void Critical_WithTecUnderAHundred_IsTheBaseChance_NotEveryHit()
		{
			var b = Battle(200, 10, 1000);
			foreach (var m in Find<GamePlayScene>().party.GetArrayFromOrigin()) m.tec = 60;
			int crits = Enumerable.Range(0, 200).Count(_ => b.CalcCritical(0, new ActivationSkillList(), new MemberParamUpData()));
			// With tec 60, 200 rolls must give at least one critical and at most half of them.
			Assert.InRange(crits, 1, 100);
		}

		[Fact]
		public void EnemyHit_IsAtkLessPartyDef_AtLeastFivePercent_ThenBlockReflectionAndGuts()
		{
			var b = Battle(200, 10, 1);
			var hit = b.CalcReceiveDamgeSingle(new MemberParamUpData(), null);
			Assert.Equal(50u - 40, hit.damage);
			Assert.False(hit.guts);
			// Blocking 500‰ halves the 10 to 5, reflection yields 1, and the guts flag comes back
			// set.
			hit = b.CalcReceiveDamgeSingle(new MemberParamUpData { damage_block_per = 500, damage_reflect_per = 20, guts = true }, null);
			Assert.Equal(5u, hit.damage);
			Assert.Equal(1u, hit.reflect_damage);
			Assert.True(hit.guts);
			foreach (var m in Find<GamePlayScene>().party.GetArrayFromOrigin()) m.def = 100;
			// A defence of 100 per member exceeds the attack, so the hit falls to the 5% floor: 50
			// × 5 / 100 = 2.
			Assert.Equal(50u * 5 / 100, b.CalcReceiveDamgeSingle(new MemberParamUpData(), null).damage);
		}

		[Fact]
		public void Continue_CostsOneHundredStones_AndIsRefusedWithFewer()
		{
			Battle(200, 10, 1000);
			Player.StoneFree = 150;
			Send(f => GameRequest.Dungeon.Continue(f, null, null));
			Assert.Equal(50u, ResponseCacheBase<UserDataCache>.Instance.Get().StoneFree);
			// With only 50 left, a second continue gets a 400 and an error dialog, and the stones
			// stay at 50.
			GameRequest.Dungeon.Continue(p => { }, null, null);
			Until(() => UnityPlayer.Host.Requests.Contains(("dungeon.DungeonContinue", "400")), 10, false);
			Until(() => Find<Dialog>() != null, 10, false);
			Assert.Equal(50, Player.StoneFree);
		}
	}
}
