/*
 * Sends a limit-break request for one character together with a count, then applies the server
 * reply to the shared dmPlayer.Instance state. The constructor snapshots the character, the count
 * and the player's current points into BeforeData and queues a PostData body. Parse writes the
 * returned item counts and points into the player and records each item's prior count in
 * BeforeData. It then re-parses the stored character in place, keeping a clone so the caller can
 * compare the before and after states or roll back.
 */
using System.Collections.Generic;

namespace Api.Training
{
    /// <summary>
    /// 限界突破の使用
    /// </summary>
    public class LimitBreak : ApiBase
    {
        /// <summary>
        /// Set by Parse to the player's own dictionary entry, so afterChara is the same object the
        /// rest of the game sees, not a copy.
        /// </summary>
        dmCharacter targetChara;
        BeforeData beforedata;

        /// <summary>
        /// BeforeData must be built here, before the request goes out, because it copies the
        /// player's points as they stand at that moment.
        /// </summary>
        public LimitBreak(dmCharacter chara, int number)
        {
            // 使用素材以外の情報などを記録していく(APIケース)
            beforedata = new BeforeData(chara, number);

            SetPostData(new PostData(chara, number));
        }

        public override string endPoint => "/training/limitbreak";
        public override Method method => Method.Post;

        /// <summary>
        /// 強化完了後のキャラ
        /// </summary>
        public dmCharacter afterChara => targetChara;
        public BeforeData beforeData => beforedata;

        public override bool Parse(JSONObject json)
        {
            if (!json.IsObject)
            {
                return false;
            }
            if (!json.HasField("items"))
            {
                return JsonTool.Log("items not found");
            }
            if (!json.HasField("point"))
            {
                return JsonTool.Log("point not found");
            }
            if (!json.HasField("target"))
            {
                return JsonTool.Log("target not found");
            }

            dmPlayer player = dmPlayer.Instance;
            List<dmItemSet> itemList = new List<dmItemSet>();

            if (!JsonTool.ParseList(json["items"], ref itemList))
            {
                return JsonTool.Log("items");
            }

            // Each item's previous count is recorded before the player's entry is overwritten. An
            // item the player did not hold is stored with count 0, so restoring from the list
            // would zero it rather than leave it missing. Example: holding 5 of item 10 and
            // receiving number 3 records (10, 5) and sets the count to 3.
            foreach (dmItemSet set in itemList)
            {
                // 元に戻せるように格納
                dmItemSet item = null;
                if (!player.items.TryGetValue(set.no, out item))
                {
                    // For an item the player did not hold, the parsed set object itself becomes
                    // the player's entry.
                    player.items.Add(set.no, set);

                    beforedata.items.Add(new dmItemSet(set.no, 0));
                }
                else
                {
                    beforedata.items.Add(new dmItemSet(set.no, item.number));

                    item.number = set.number;
                }
            }

            dmGamePoint point = new dmGamePoint();
            if (!point.Parse(json["point"]))
            {
                return JsonTool.Log("point");
            }
            player.point = point;

            JSONObject jsonTarget = json["target"];

            long targetCarano = 0;
            // The target's characterNo selects which existing character gets updated; a character
            // the player does not own makes the parse fail.
            if (!jsonTarget.GetField(ref targetCarano, "characterNo"))
            {
                return JsonTool.Log("characterNo");
            }
            if (player.characters.TryGetValue(targetCarano, out targetChara))
            {
                // 元に戻せるように格納
                beforedata.chara = targetChara.Clone();

                if (!targetChara.Parse(jsonTarget))
                {
                    // On a failed parse the dictionary slot is pointed at the clone, so the player
                    // keeps the pre-request character, while targetChara still refers to the
                    // object that Parse was writing into.
                    player.characters[targetCarano] = beforedata.chara;
                    return JsonTool.Log("chara");
                }
            }
            else
            {
                return JsonTool.Log("CHARA NOT FOUND");
            }
            return true;
        }

        /// <summary>
        /// 強化前の状態
        /// </summary>
        public class BeforeData
        {
            /// <summary>
            /// chara, items and point hold the pre-request state; usenumber is the count that was
            /// sent with the request.
            /// </summary>
            public dmCharacter chara;
            public int usenumber;
            public List<dmItemSet> items = new List<dmItemSet>();
            public dmGamePoint point = new dmGamePoint();

            public BeforeData(dmCharacter basechara, int number)
            {
                point.CopyFrom(dmPlayer.Instance.point);
                chara = basechara.Clone();
                usenumber = number;
            }
        }

        public override void Write(JsonTool.Writer writer)
        {
        }

        /// <summary>
        /// Request body carrying the character number as "target" and the count as "number"; Parse
        /// reads the same two keys back and fails if either is absent.
        /// </summary>
        private class PostData : JsonTool.IJsonConvetable
        {
            public long target;
            public int number;

            public PostData(dmCharacter target, int number)
            {
                this.target = target.characterNo;
                this.number = number;
            }

            public bool Parse(JSONObject json)
            {
                if (!json.IsObject)
                {
                    return false;
                }
                if (!json.GetField(ref target, "target"))
                {
                    return false;
                }
                if (!json.GetField(ref number, "number"))
                {
                    return false;
                }
                return true;
            }

            public void Write(JsonTool.Writer writer)
            {
                writer.BeginObject();
                writer.Write("target", target);
                writer.Write("number", number);
                writer.EndObject();
            }
        }
    }
}
