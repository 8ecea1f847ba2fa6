using UnityEngine;
using Xunit;
using static Game.Tests.RuleData;
using Type = dmElementData.ElementType;

namespace Game.Tests
{
    // Training and sell: the per-rarity tables behind the exp, maso and sell figures, and the
    // limit-break border.
    [Collection("Engine")]
    public class TrainingRulesTests
    {
        // training_exp: array and object (rarityN) forms, 1-based by rarity, optionally wrapped.
        const string ExpTable = "{'training_exp':{'daemon':[10,20,30],'monster':{'rarity1':1,'rarity3':3},"
            + "'gimmick':[100,200],'boost':[1000,2000]}}";

        [Fact]
        public void FeedExpComesFromTheTableOfItsTypeByRarity()
        {
            WithSpec("training_exp", ExpTable, () =>
            {
                dmTrainingExpTable t = new dmTrainingExpTable();   // read from the spec cache, as dmParams does
                Assert.Equal(20, t.GetBaseExp(Elem(Type.Daemon, 2)));
                Assert.Equal(3, t.GetBaseExp(Elem(Type.Monster, 3)));
                Assert.Equal(0, t.GetBaseExp(Elem(Type.Monster, 2)));   // object form: a missing rarityN is 0
                Assert.Equal(1, t.GetBaseExp(Elem(Type.Circle, 1)));    // circles read the monster table
                Assert.Equal(200, t.GetBaseExp(Elem(Type.Gimmick, 2)));
                Assert.Equal(0, t.GetBaseExp(Elem(Type.Enemy, 1)));     // no table: no exp
                dmElementData boost = Parsed<dmElementData>("{" + Monster + ",'type':'Monster','rarity':2,'personalities':['強化用素材']}");
                Assert.True(boost.isBoostMaterial);                      // boost materials: the boost table
                Assert.Equal(2000, t.GetBaseExp(boost));
            });
            PlayerLoopRunner.Reset();
            Assert.False(new dmElementData().Parse(J("{" + Monster.Replace(",'iq':1", "") + ",'type':'Monster','rarity':2}")));
        }

        [Fact]
        public void TrainingExpTableNeedsEveryType()
        {
            PlayerLoopRunner.Reset();
            Assert.False(new dmTrainingExpTable().Parse(J("{'daemon':[1],'monster':[1],'gimmick':[1]}")));
            Assert.False(new dmTrainingExpTable().Parse(J("{'daemon':'x','monster':[1],'gimmick':[1],'boost':[1]}")));
        }

        // sell_chara: the maso a sold character gives, by rarity.
        [Fact]
        public void SellPriceIsReadByRarity()
        {
            WithSpec("sell_chara", "{'sell_chara':{'rarity1':100,'rarity4':4000}}", () =>
            {
                dmSellCharaTable sell = new dmSellCharaTable();
                Assert.Equal(100, sell[1]);
                Assert.Equal(4000, sell[4]);
                Assert.Equal(0, sell[6]);
            });
            PlayerLoopRunner.Reset();
            Assert.False(new dmSellCharaTable().Parse(J("'100'")));
        }

        // Each selected character adds its price and one mana stone of its rarity (5 and up share the
        // last slot); boost materials give no stone. Deselecting takes them back.
        [Fact]
        public void SellTotalsPriceAndManaStonesPerRarity()
        {
            PlayerLoopRunner.Reset();
            Atelier.dmSellController c = new GameObject("sell").AddComponent<Atelier.dmSellController>();
            TMPro.TextMeshProUGUI[] stones = new TMPro.TextMeshProUGUI[5];
            for (int i = 0; i < 5; ++i) stones[i] = new GameObject().AddComponent<TMPro.TextMeshProUGUI>();
            dmSellCharaTable table = new dmSellCharaTable();
            Assert.True(table.Parse(J("{'rarity2':100,'rarity3':300,'rarity6':600}")));
            Set(c, "selltable", table);
            Set(c, "ManaStoneTexts", stones);
            Set(c, "GetMasoText", new GameObject().AddComponent<TMPro.TextMeshProUGUI>());
            Set(c, "ApplyButton", new GameObject().AddComponent<UnityEngine.UI.Button>());
            Set(c, "ApplyButtonImage", new GameObject().AddComponent<UnityEngine.UI.Image>());
            Party.dmCharaListItem r2 = Tile(Elem(Type.Monster, 2)), r6 = Tile(Elem(Type.Daemon, 6));
            Party.dmCharaListItem boost = Tile(Parsed<dmElementData>("{" + Monster + ",'type':'Monster','rarity':3,'isBoostMaterial':true}"));
            foreach (Party.dmCharaListItem i in new[] { r2, r6, boost }) { Set(i, "choice_", 1); c.OnListViewUpdate(null, i); }
            Assert.Equal("1,000", ((TMPro.TextMeshProUGUI)Get(c, "GetMasoText")).text);
            Assert.Equal("0,1,0,0,1", string.Join(",", System.Linq.Enumerable.Select(stones, t => t.text)));
            Set(r6, "choice_", 0);
            c.OnListViewUpdate(null, r6);
            Assert.Equal("400", ((TMPro.TextMeshProUGUI)Get(c, "GetMasoText")).text);
            Assert.Equal("0", stones[4].text);
            Assert.True(((UnityEngine.UI.Button)Get(c, "ApplyButton")).interactable);
        }

        static Party.dmCharaListItem Tile(dmElementData elem)
        {
            dmCharacter chara = new dmCharacter();
            Set(chara, "elem_", elem);
            Party.dmCharaListItem item = new GameObject().AddComponent<Party.dmCharaListItem>();
            item.Setup(Party.dmCharaListItem.SummaryType.None, chara, false, null, null, null, null);
            return item;
        }

        // levelup-skill: skill-up maso per base rarity, read as table[level + 1] (1-based).
        [Fact]
        public void SkillUpCostIsReadByRarityAndNextLevel()
        {
            WithSpec("levelup-skill", "{'levelup-skill':{'rarity3':[100,200,300]}}", () =>
            {
                Assert.Equal(200, dmParams.CharaSkillTable().rarity(3)[2]);
                Assert.Null(dmParams.CharaSkillTable().rarity(4));
            });
            WithSpec("levelup-skill", "{'rarity3':[100,'x']}", () => Assert.Null(dmParams.CharaSkillTable()));
        }

        // maten: read 0-based as table[rank + 1].
        [Fact]
        public void MatenCostIsReadFromZero()
        {
            WithSpec("maten", "{'rarity4':[0,10,20,30]}", () => Assert.Equal(10, dmParams.MatenTable().rarity(4)[1]));
        }

        // limitbreak: one list read 1-based by the level a break reaches (maxLevel + i).
        [Fact]
        public void LimitBreakCostIsReadByLevel()
        {
            WithSpec("limitbreak", "{'limitbreak':[5,6,7]}", () => Assert.Equal(6, dmParams.LimitBreakTable()[2]));
            WithSpec("limitbreak", "{'limitbreak':{'a':1}}", () => Assert.Null(dmParams.LimitBreakTable()));
        }

        // Limit break: a daemon needs maten rank 4 and level (rarity + 4) * 10; a cap of 100 ends it.
        [Fact]
        public void LimitBreakNeedsMatenFourAndTheLevelBorder()
        {
            dmElementData daemon = Elem(Type.Daemon, 3);
            Assert.False(daemon.CanLimitBreak(70, 70, 3));
            Assert.False(daemon.CanLimitBreak(69, 70, 4));
            Assert.True(daemon.CanLimitBreak(70, 70, 4));
            Assert.False(daemon.CanLimitBreak(100, 100, 4));
            Assert.True(Elem(Type.Monster, 2).CanLimitBreak(50, 50, 0));   // others: (rarity + 3) * 10
            Assert.Equal(50, dmElementData.CalcBaseLimitLevelFromRarity(Type.Daemon, 6));
        }
    }
}
