/*
 * Orders characters, friend entries, list items, encyclopedia entries and items by a chosen key
 * and direction, and stores that choice as JSON. One instance holds a key and an order, and every
 * Compare overload reads them, so changing either field changes how the next sort ranks elements.
 * The character and list-item overloads test the selected key first, then fall back to
 * DefaultCompare for a fixed chain of tie-breakers. List items pinned to the first or last
 * position outrank any key, and friend wrappers hand their chara to another overload. Parse and
 * Write use the same two fields, "key" and "order".
 */
using System.Collections.Generic;

namespace Party
{
    /// <summary>
    /// Implements IComparer for seven element types plus JSON conversion, so one configured
    /// instance can serve as the comparer for any of them.
    /// </summary>
    public class dmCharaListSort
        : IComparer<dmCharacter>
        , IComparer<dmFriendData>
        , IComparer<dmCharaListItem>
        , IComparer<Ready.dmReadyFriendListItem>
        , IComparer<Friend.dmFriendListItem>
        , IComparer<MyRoom.dmEncyclopediaListItem>
        , IComparer<dmItemData>
        , JsonTool.IJsonConvetable
    {
        /// <summary>
        /// Sort keys offered by the comparers; the dmItemData overload honours only Rarity, and the
        /// encyclopedia overload ignores the key when both entries carry a nonzero dictionary.
        /// </summary>
        public enum Key
        {
            Default,
            Level,
            Division,
            Hp,
            Atk,
            Dps,
            Cost,
            Rarity,
            WelcomeDate,

            /// <summary>
            /// Max follows the real keys and has no case in any switch, so KeyToJapanease returns
            /// its fallback label for it and the comparers go straight to their tie-breakers.
            /// </summary>
            Max
        }

        /// <summary>
        /// Direction applied to every key and tie-breaker, except pinned positions and the ready
        /// list's kind grouping.
        /// </summary>
        public enum Order
        {
            Asc,
            Desc
        }

        /// <summary>
        /// A new instance sorts by level, highest first, until Parse or a constructor sets other
        /// values.
        /// </summary>
        public dmCharaListSort.Key key = Key.Level;
        public dmCharaListSort.Order order = Order.Desc;

        public dmCharaListSort() { }

        /// <summary>
        /// Copies both fields, so later changes to either instance leave the other untouched.
        /// </summary>
        public dmCharaListSort(dmCharaListSort other)
        {
            this.key = other.key;
            this.order = other.order;
        }

        public dmCharaListSort(Key key, Order order)
        {
            this.key = key;
            this.order = order;
        }

        /// <summary>
        /// True for Default and WelcomeDate only; every other key, including Max, yields false.
        /// </summary>
        public static bool IsExceptKeyForFriend(Key key)
        {
            return key == dmCharaListSort.Key.Default
                || key == dmCharaListSort.Key.WelcomeDate;
        }

        /// <summary>
        /// Maps each listed key to its display label; Max and any value cast from an unlisted
        /// integer take the default branch.
        /// </summary>
        public static string KeyToJapanease(Key key)
        {
            switch (key)
            {
                case Key.Default: return "標準";
                case Key.Level: return "LV順";
                case Key.Division: return "属性順";
                case Key.Hp: return "HP順";
                case Key.Atk: return "攻撃力順";
                case Key.Dps: return "DPS順";
                case Key.Cost: return "召喚マナ順";
                case Key.Rarity: return "レアリティ順";
                case Key.WelcomeDate: return "入手順";
                default: return "不明";
            }
        }

        /// <summary>
        /// Same pattern as KeyToJapanease, with a fallback label for values outside Asc and Desc.
        /// </summary>
        public static string OrderToJapanease(Order order)
        {
            switch (order)
            {
                case Order.Asc: return "昇順";
                case Order.Desc: return "降順";
                default: return "不明";
            }
        }

        /// <summary>
        /// Ranks pinned positions: First sorts before anything that is not First, Last after
        /// anything that is not Last, and every other pair ties at 0. For example, x = None and y =
        /// First gives 1, so y comes first; x = First and y = Last gives -1. The order field is not
        /// consulted, so pinned items stay in place under both Asc and Desc.
        /// </summary>
        private int Compare(dmCharaListPosition x, dmCharaListPosition y)
        {
            if (x == y)
            {
                return 0;
            }

            // The x checks run before the y checks; x == y was already excluded, so First against
            // Last resolves here without reaching the y branches.
            if (x == dmCharaListPosition.First)
            {
                return -1;
            }

            if (x == dmCharaListPosition.Last)
            {
                return 1;
            }

            if (y == dmCharaListPosition.First)
            {
                return 1;
            }

            if (y == dmCharaListPosition.Last)
            {
                return -1;
            }

            // Reached when neither side is First or Last, such as None against another unpinned
            // value.
            return 0;
        }

        /// <summary>
        /// Values for the key come from the item's property delegates, each called with the item
        /// itself, rather than from fields on chara. Only when positions tie and the key values are
        /// equal does the comparison drop to DefaultCompare on the wrapped characters.
        /// </summary>
        public int Compare(dmCharaListItem x, dmCharaListItem y)
        {
            int result;

            // Both None means no pin, so the position step is skipped; a pin on either side can
            // decide the result before the key is looked at.
            if (x.position != dmCharaListPosition.None || y.position != dmCharaListPosition.None)
            {
                result = Compare(x.position, y.position);
                if (result != 0)
                {
                    return result;
                }
            }

            switch (this.key)
            {
                case Key.Default:
                    // Each case follows one pattern: Asc subtracts y from x, Desc subtracts x from
                    // y, so with levels 10 and 20 Desc returns 20 - 10 = 10 and the level-20 item
                    // sorts first. Equal values break out to the tie-breaker.
                    if (x.property.dictionary(x) != y.property.dictionary(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.dictionary(x) - y.property.dictionary(y)
                            : y.property.dictionary(y) - x.property.dictionary(x);
                    }

                    break;

                case Key.Level:
                    if (x.property.level(x) != y.property.level(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.level(x) - y.property.level(y)
                            : y.property.level(y) - x.property.level(x);
                    }

                    break;

                case Key.Division:
                    if (x.property.division(x) != y.property.division(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.division(x) - y.property.division(y)
                            : y.property.division(y) - x.property.division(x);
                    }

                    break;

                case Key.Hp:
                    if (x.property.hp(x) != y.property.hp(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.hp(x) - y.property.hp(y)
                            : y.property.hp(y) - x.property.hp(x);
                    }

                    break;

                case Key.Atk:
                    if (x.property.atk(x) != y.property.atk(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.atk(x) - y.property.atk(y)
                            : y.property.atk(y) - x.property.atk(x);
                    }

                    break;

                // The dps values are compared directly, so only equal values fall through to
                // DefaultCompare.
                case Key.Dps:
                    {
                        var dps = this.order == Order.Asc
                            ? x.property.dps(x).CompareTo(y.property.dps(y))
                            : y.property.dps(y).CompareTo(x.property.dps(x));

                        if (dps != 0)
                        {
                            return dps;
                        }
                    }
                    break;

                case Key.Cost:
                    if (x.property.cost(x) != y.property.cost(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.cost(x) - y.property.cost(y)
                            : y.property.cost(y) - x.property.cost(x);
                    }

                    break;

                case Key.Rarity:
                    if (x.property.rarity(x) != y.property.rarity(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.rarity(x) - y.property.rarity(y)
                            : y.property.rarity(y) - x.property.rarity(x);
                    }

                    break;

                // The two DateTime values are compared directly, so any gap orders them.
                case Key.WelcomeDate:
                    if (x.property.welcomeDate(x) != y.property.welcomeDate(y))
                    {
                        return this.order == Order.Asc
                            ? x.property.welcomeDate(x).CompareTo(y.property.welcomeDate(y))
                            : y.property.welcomeDate(y).CompareTo(x.property.welcomeDate(x));
                    }

                    break;
            }

            // Every key that leaves a tie, and Max, which has no case, arrives here.
            return DefaultCompare(x.chara, y.chara);
        }

        /// <summary>
        /// Tie-break chain shared by the character overloads: rarity, division, summon cost, max
        /// HP, attack, dictionary and then elementNo, each in the direction set by order. It
        /// returns 0 only when all seven match.
        /// </summary>
        private int DefaultCompare(dmCharacter x, dmCharacter y)
        {
            // Null handling ignores order: a null character always sorts before a non-null one,
            // and two nulls tie.
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return +1;
            }

            var xElement = x.elem;
            var yElement = y.elem;

            // Under Desc, rarities 3 and 5 give 5 - 3 = 2, placing the rarity-5 character ahead.
            if (xElement.rarity != yElement.rarity)
            {
                return this.order == Order.Asc
                    ? xElement.rarity - yElement.rarity
                    : yElement.rarity - xElement.rarity;
            }

            if (xElement.division != yElement.division)
            {
                return this.order == Order.Asc
                    ? xElement.division - yElement.division
                    : yElement.division - xElement.division;
            }

            if (xElement.summonCost != yElement.summonCost)
            {
                return this.order == Order.Asc
                    ? xElement.summonCost - yElement.summonCost
                    : yElement.summonCost - xElement.summonCost;
            }

            if (x.maxHp != y.maxHp)
            {
                return this.order == Order.Asc
                    ? x.maxHp - y.maxHp
                    : y.maxHp - x.maxHp;
            }

            if (x.atk != y.atk)
            {
                return this.order == Order.Asc
                    ? x.atk - y.atk
                    : y.atk - x.atk;
            }

            // The else branch means elementNo is checked only when dictionary values are equal,
            // the same effect as falling through.
            if (x.dictionary != y.dictionary)
            {
                return this.order == Order.Asc
                    ? x.dictionary - y.dictionary
                    : y.dictionary - x.dictionary;
            }
            else
            {
                if (x.elementNo != y.elementNo)
                {
                    return this.order == Order.Asc
                        ? x.elementNo - y.elementNo
                        : y.elementNo - x.elementNo;
                }
            }

            return 0;
        }

        #region JsonTool.IJsonConvetable

        /// <summary>
        /// Succeeds only for an object holding both "key" and "order"; each failure path hands
        /// false to JsonTool.Log and returns its result.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject)
            {
                return JsonTool.Log("must be object", false);
            }

            // Both fields are checked for presence before either is parsed, so a missing order is
            // reported before key is read.
            if (!json.HasField("key"))
            {
                return JsonTool.Log("not found", false);
            }

            if (!json.HasField("order"))
            {
                return JsonTool.Log("not found", false);
            }

            // TryParse writes straight into the fields by ref; key is handled before order.
            if (!JsonTool.TryParse(json["key"], ref this.key))
            {
                return JsonTool.Log("key", false);
            }

            if (!JsonTool.TryParse(json["order"], ref this.order))
            {
                return JsonTool.Log("order", false);
            }

            return true;
        }

        /// <summary>
        /// Emits key and order under the field names Parse looks for.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("key", key);
            writer.Write("order", order);
            writer.EndObject();
        }

        #endregion

        #region IComparer<Ready.dmReadyFriendListItem>

        /// <summary>
        /// Groups entries by data.kind before anything else, always ascending by its integer value
        /// whatever order says; entries of the same kind are then ranked by their chara through the
        /// matching Compare overload.
        /// </summary>
        public int Compare(Ready.dmReadyFriendListItem xx, Ready.dmReadyFriendListItem yy)
        {
            if (xx.data.kind != yy.data.kind)
            {
                var x = (int)xx.data.kind;
                var y = (int)yy.data.kind;
                return x - y;
            }

            return this.Compare(xx.chara, yy.chara);
        }

        #endregion

        #region IComparer<Friend.dmFriendListItem>

        /// <summary>
        /// Ranks friend list entries by x.friend.chara alone.
        /// </summary>
        public int Compare(Friend.dmFriendListItem x, Friend.dmFriendListItem y)
        {
            return this.Compare(x.friend.chara, y.friend.chara);
        }

        #endregion

        #region IComparer<dmFriendData>

        /// <summary>
        /// Delegates entirely to the overload matching the chara field's type.
        /// </summary>
        public int Compare(dmFriendData x, dmFriendData y)
        {
            return this.Compare(x.chara, y.chara);
        }

        #endregion

        #region IComparer<dmCharacter>

        /// <summary>
        /// Same key switch as the list-item overload but read from the character's own fields and
        /// elem. x and y must be non-null here, since the switch reads their fields before
        /// DefaultCompare runs.
        /// </summary>
        public int Compare(dmCharacter x, dmCharacter y)
        {
            switch (this.key)
            {
                case Key.Default:
                    if (x.dictionary != y.dictionary)
                    {
                        return this.order == Order.Asc
                            ? x.dictionary - y.dictionary
                            : y.dictionary - x.dictionary;
                    }

                    break;

                case Key.Level:
                    if (x.level != y.level)
                    {
                        return this.order == Order.Asc
                            ? x.level - y.level
                            : y.level - x.level;
                    }

                    break;

                case Key.Division:
                    if (x.elem.division != y.elem.division)
                    {
                        return this.order == Order.Asc
                            ? x.elem.division - y.elem.division
                            : y.elem.division - x.elem.division;
                    }

                    break;

                case Key.Hp:
                    if (x.maxHp != y.maxHp)
                    {
                        return this.order == Order.Asc
                            ? x.maxHp - y.maxHp
                            : y.maxHp - x.maxHp;
                    }

                    break;

                case Key.Atk:
                    if (x.atk != y.atk)
                    {
                        return this.order == Order.Asc
                            ? x.atk - y.atk
                            : y.atk - x.atk;
                    }

                    break;

                case Key.Dps:
                    {
                        var dps = this.order == Order.Asc
                            ? x.dps.CompareTo(y.dps)
                            : y.dps.CompareTo(x.dps);

                        if (dps != 0)
                        {
                            return dps;
                        }
                    }
                    break;

                case Key.Cost:
                    if (x.elem.summonCost != y.elem.summonCost)
                    {
                        return this.order == Order.Asc
                            ? x.elem.summonCost - y.elem.summonCost
                            : y.elem.summonCost - x.elem.summonCost;
                    }

                    break;

                case Key.Rarity:
                    if (x.elem.rarity != y.elem.rarity)
                    {
                        return this.order == Order.Asc
                            ? x.elem.rarity - y.elem.rarity
                            : y.elem.rarity - x.elem.rarity;
                    }

                    break;

                case Key.WelcomeDate:
                    if (x.welcomeDate != y.welcomeDate)
                    {
                        return this.order == Order.Asc
                            ? x.welcomeDate.CompareTo(y.welcomeDate)
                            : y.welcomeDate.CompareTo(x.welcomeDate);
                    }

                    break;
            }

            // Reached on a tie, or for Max, which has no case.
            return DefaultCompare(x, y);
        }

        #endregion

        #region IComparer<dmEncyclopediaListItem>

        /// <summary>
        /// Nonzero dictionary numbers on both sides decide the result by dictionary alone, ignoring
        /// key; equal numbers return 0 with no further tie-break. Otherwise two characters or two
        /// items use their own overloads.
        /// </summary>
        public int Compare(MyRoom.dmEncyclopediaListItem x, MyRoom.dmEncyclopediaListItem y)
        {
            if (x.dictionary != 0 && y.dictionary != 0)
            {
                return this.order == Order.Asc
                    ? x.dictionary - y.dictionary
                    : y.dictionary - x.dictionary;
            }

            if (x.chara != null && y.chara != null)
            {
                return Compare(x.chara, y.chara);
            }

            if (x.item != null && y.item != null)
            {
                return Compare(x.item, y.item);
            }

            // A character against an item, or any pair lacking what the earlier branches test for,
            // ties.
            return 0;
        }

        #endregion

        #region IComparer<dmItemData>

        /// <summary>
        /// Rarity is the only key with a case here; any other key goes straight to dictionary and
        /// then no.
        /// </summary>
        public int Compare(dmItemData x, dmItemData y)
        {
            switch (this.key)
            {
                case Key.Rarity:
                    if (x.rarity != y.rarity)
                    {
                        return this.order == Order.Asc
                            ? x.rarity - y.rarity
                            : y.rarity - x.rarity;
                    }

                    break;
            }

            // Dictionary counts only when both values are positive, so an item with 0 or a
            // negative dictionary is ranked by no alone; for example, dictionary 5 against 0 skips
            // this block.
            if (0 < x.dictionary && 0 < y.dictionary)
            {
                if (x.dictionary != y.dictionary)
                {
                    return this.order == Order.Asc
                        ? x.dictionary - y.dictionary
                        : y.dictionary - x.dictionary;
                }
            }

            // Final tie-break by no, following order; equal numbers give 0.
            return this.order == Order.Asc
                ? x.no - y.no
                : y.no - x.no;
        }

        #endregion
    }
}
