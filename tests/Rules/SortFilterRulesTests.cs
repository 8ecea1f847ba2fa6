/*
 * Checks how dmCharaListSort orders list tiles and item data, how a saved sort parses, and how the
 * saved filter keeps or hides characters. Tiles are real dmCharaListItem components set up with a
 * Prop that reports only level, rarity, division and dps. Sorted runs List.Sort with the sort's
 * Compare and joins the names, so a whole order is checked as one string. The filter tests call
 * IsFiltering on a Prop directly, where true means the character is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Party;
using UnityEngine;
using Xunit;
using static Game.Tests.RuleData;
using Div = dmElementData.DivisionType;
using Key = Party.dmCharaListSort.Key;
using Order = Party.dmCharaListSort.Order;

namespace Game.Tests
{
    // Character lists: dmCharaListSort over list items, the item sort, and the saved filter.
    [Collection("Engine")]
    public class SortFilterRulesTests
    {
        // The values one list tile reports (the test's own stand-in for a character's property).
        class Prop : ICharaListItemProperty
        {
            /// <summary>
            /// Only these four fields vary. Every other member returns a fixed neutral value, so it
            /// cannot affect a comparison or the filter.
            /// </summary>
            public int lv, rare; public Div div; public float dp;
            /// <summary>
            /// The pinned-tile test still works with None here, so the position passed to Setup is
            /// the one the sort reads.
            /// </summary>
            public dmCharaListPosition position() { return dmCharaListPosition.None; }
            public int dictionary(dmCharaListItem i) { return 0; }
            public int level(dmCharaListItem i) { return lv; }
            public Div division(dmCharaListItem i) { return div; }
            public bool isSpecialBonus(dmCharaListItem i) { return false; }
            public int hp(dmCharaListItem i) { return 0; }
            public int atk(dmCharaListItem i) { return 0; }
            public float dps(dmCharaListItem i) { return dp; }
            public DateTime welcomeDate(dmCharaListItem i) { return DateTime.MinValue; }
            public string levelText(dmCharaListItem i) { return ""; }
            public bool favorite(dmCharaListItem i) { return false; }
            public bool newFlag(dmCharaListItem i) { return false; }
            public string prefix(dmCharaListItem i) { return ""; }
            public string bundle(dmCharaListItem i) { return ""; }
            public string asset(dmCharaListItem i) { return ""; }
            public int cost(dmCharaListItem i) { return 0; }
            public int rarity(dmCharaListItem i) { return rare; }
            public string skillText(dmCharaListItem i) { return ""; }
            public Sprite divisionSprite(dmCharaListItem i) { return null; }
            public bool canDetailDialog(dmCharaListItem i) { return false; }
        }

        /// <summary>
        /// Position defaults to Normal, so a tile sorts by key unless First or Last is given.
        /// </summary>
        static dmCharaListItem Tile(string name, int level, dmCharaListPosition pos = dmCharaListPosition.Normal, float dps = 0)
        {
            dmCharaListItem item = new GameObject(name).AddComponent<dmCharaListItem>();
            item.Setup(dmCharaListItem.SummaryType.None, new Prop { lv = level, dp = dps }, pos, false, null, null, null, null);
            return item;
        }

        /// <summary>
        /// List.Sort is not stable, so every case uses distinct keys to get one definite order.
        /// </summary>
        static string Sorted(dmCharaListSort sort, params dmCharaListItem[] items)
        {
            List<dmCharaListItem> l = items.ToList();
            l.Sort(sort.Compare);
            return string.Join(",", l.Select(i => i.name));
        }

        [Fact]
        public void ListSortsByKeyInEitherOrderWithPinnedTilesOutside()
        {
            PlayerLoopRunner.Reset();
            dmCharaListItem a = Tile("a", 5), b = Tile("b", 30), c = Tile("c", 12);
            // Levels are 5, 30 and 12, so descending gives b,c,a and ascending gives a,c,b.
            Assert.Equal("b,c,a", Sorted(new dmCharaListSort(Key.Level, Order.Desc), a, b, c));
            Assert.Equal("a,c,b", Sorted(new dmCharaListSort(Key.Level, Order.Asc), a, b, c));
            dmCharaListItem first = Tile("first", 1, dmCharaListPosition.First), last = Tile("last", 99, dmCharaListPosition.Last);
            // The First tile leads and the Last tile ends whatever their levels: last has 99 and
            // first has 1, yet neither enters the sorted middle.
            Assert.Equal("first,b,c,a,last", Sorted(new dmCharaListSort(Key.Level, Order.Desc), last, a, b, first, c));
        }

        [Fact]
        public void DpsComparesTheExactValues()
        {
            PlayerLoopRunner.Reset();
            dmCharaListSort sort = new dmCharaListSort(Key.Dps, Order.Desc);
            // 10.7 and 10.2 differ by less than one, so a compare truncating to int would call
            // them equal. Descending puts the larger first, giving a negative result.
            Assert.True(sort.Compare(Tile("x", 1, dps: 10.7f), Tile("y", 1, dps: 10.2f)) < 0);
            Assert.True(sort.Compare(Tile("x", 1, dps: 9f), Tile("y", 1, dps: 11f)) > 0);
        }

        static dmItemData Item(int no, int rarity, int dictionary)
        {
            // Items carry only the number, rarity and dictionary fields that the item comparison
            // reads.
            return new dmItemData { no = no, rarity = rarity, dictionary = dictionary };
        }

        [Fact]
        public void ItemsSortByRarityOnlyThenDictionaryThenNumber()
        {
            dmCharaListSort byRarity = new dmCharaListSort(Key.Rarity, Order.Desc);
            // Rarity 5 comes before 3 in descending order.
            Assert.True(byRarity.Compare(Item(1, 5, 9), Item(2, 3, 1)) < 0);
            dmCharaListSort byLevel = new dmCharaListSort(Key.Level, Order.Asc);
            // For items a Level key compares dictionary ascending, putting 9 after 1. A zero
            // dictionary falls back to number, putting 1 before 2.
            Assert.True(byLevel.Compare(Item(1, 5, 9), Item(2, 3, 1)) > 0);   // level means nothing for items: dictionary
            Assert.True(byLevel.Compare(Item(1, 5, 0), Item(2, 3, 1)) < 0);   // no dictionary: number
        }

        [Fact]
        public void SavedSortNeedsKeyAndOrder()
        {
            PlayerLoopRunner.Reset();
            dmCharaListSort s = Parsed<dmCharaListSort>("{'key':'Rarity','order':'Asc'}");
            Assert.Equal(Key.Rarity, s.key);
            Assert.Equal(Order.Asc, s.order);
            // A missing order, or a key name that is not a Key value, fails the parse.
            Assert.False(new dmCharaListSort().Parse(J("{'key':'Rarity'}")));
            Assert.False(new dmCharaListSort().Parse(J("{'key':'Size','order':'Asc'}")));
        }

        /// <summary>
        /// Every button is on except fire and rare4, so exactly those two groups are dropped.
        /// </summary>
        const string Filter = "{'daemon':true,'monster':true,'gimmick':true,'void':true,'fire':false,'water':true,"
            + "'earth':true,'light':true,'dark':true,'rare1':true,'rare2':true,'rare3':true,'rare4':false,'rare5':true,'rare6':true}";

        [Fact]
        public void FilterHidesOffDivisionsAndRarities()
        {
            dmCharaListFilter.FilterData f = Parsed<dmCharaListFilter.FilterData>(Filter);
            // isChange reports a filter that narrows the list, and a fresh FilterData reports
            // false.
            Assert.True(f.isChange);
            // Water at rarity 3 is kept, while fire, or rarity 4, is dropped.
            Assert.True(f.IsFiltering(new Prop { div = Div.Water, rare = 3 }, null));
            Assert.False(f.IsFiltering(new Prop { div = Div.Fire, rare = 3 }, null));
            Assert.False(f.IsFiltering(new Prop { div = Div.Water, rare = 4 }, null));
            Assert.True(f.IsFiltering(new Prop { div = Div.Inherit, rare = 7 }, null));   // outside the buttons: kept
            Assert.False(new dmCharaListFilter.FilterData().isChange);
        }

        [Fact]
        public void SavedFilterNeedsEveryButton()
        {
            PlayerLoopRunner.Reset();
            // Removing only rare6 fails the parse, so a saved filter missing any one button is not
            // used.
            Assert.False(new dmCharaListFilter.FilterData().Parse(J(Filter.Replace(",'rare6':true", ""))));
        }
    }
}
