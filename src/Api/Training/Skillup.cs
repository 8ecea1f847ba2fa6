/*
 * Sends a skill power-up request for one character, naming a kind of target (the genre) and an
 * index, and applies the reply to dmPlayer.Instance. The constructor snapshots the player's points
 * and clones the character before the request body is queued. Parse builds a new point object and
 * a new character from the reply. It then reconciles each returned item count into the player's
 * inventory while collecting item master data, and finally replaces the character and the points.
 */
using Training;
using System.Collections.Generic;

namespace Api.Training
{
    public class Skillup : ApiBase
    {
        /// <summary>
        /// target_ and index_ keep the request parameters so callers can still read what was
        /// requested once the reply arrives.
        /// </summary>
        dmSkillPowerup.Target target_;
        int index_;
        dmCharacter beforeChara_;
        dmCharacter afterChara_;
        dmGamePoint beforePoint_ = new dmGamePoint();
        List<dmItemData> materials_ = new List<dmItemData>();

        public Skillup(dmCharacter chara, dmSkillPowerup.Target genre, int index)
        {
            target_ = genre;
            index_ = index;

            beforePoint_.CopyFrom(dmPlayer.Instance.point);
            beforeChara_ = chara.Clone();

            // The enum is cast to int for the body; PostData.Parse reads it back as a plain
            // integer.
            SetPostData(new PostData(chara.characterNo, (int)genre, index));
        }

        public override string endPoint => "/training/skillup";
        public override Method method => Method.Post;

        public dmSkillPowerup.Target target => target_;
        public int index => index_;
        public dmGamePoint beforePoint => beforePoint_;
        public dmCharacter beforeChara => beforeChara_;
        public dmCharacter afterChara => afterChara_;
        public IEnumerable<dmItemData> materials => materials_;

        public override bool Parse(JSONObject json)
        {
            dmPlayer player = dmPlayer.Instance;

            if (!json.IsObject)
            {
                return false;
            }

            // ポイント値
            dmGamePoint point = new dmGamePoint();
            if (!point.Parse(json["point"]))
            {
                return false;
            }
            // The reply's character is parsed into a new object instead of the existing one, so
            // beforeChara and afterChara stay distinct.
            afterChara_ = new dmCharacter();
            if (!afterChara_.Parse(json["target"]))
            {
                return false;
            }

            // 使用されたアイテム情報
            List<dmItemSet> itemSetList = new List<dmItemSet>();
            // Once the item list parses, the rest of Parse cannot return false, so the player is
            // changed only when points, target and items have all parsed.
            if (!JsonTool.ParseList(json["items"], ref itemSetList))
            {
                return false;
            }

            // 使用アイテムリストの作成
            foreach (dmItemSet item in itemSetList)
            {
                // The result of Find is added as it is, one entry per returned item, in reply
                // order.
                dmItemData data = dmItemDataSet.Get().Find(item.no);
                materials_.Add(data);

                dmItemSet itemSet = null;
                // The returned number is the count after consumption: a positive count overwrites
                // an existing entry or adds a new one, and zero or less removes the entry when it
                // is present. Example: holding 6 and receiving 1 leaves 1; receiving 0 removes the
                // item.
                if (item.number > 0)
                {   // 消費後のアイテムが0個より多い
                    if (player.items.TryGetValue(item.no, out itemSet))
                    {   // アイテムの個数更新
                        itemSet.number = item.number;
                    }
                    else
                    {   // もともとなかったため、新規に追加
                        player.items.Add(item.no, item);
                    }
                }
                else if (player.items.ContainsKey(item.no))
                {
                    player.items.Remove(item.no);
                }
            }

            // The old character is removed first because Dictionary.Add throws on an existing key;
            // when the number is the same before and after, this removal turns the add into a
            // replacement.
            if (player.characters.ContainsKey(beforeChara.characterNo))
            {
                player.characters.Remove(beforeChara.characterNo);
            }
            player.characters.Add(afterChara.characterNo, afterChara);

            // プレイヤーデータの変更
            player.point = point;

            return true;
        }

        public override void Write(JsonTool.Writer writer)
        {
        }

        private class PostData : JsonTool.IJsonConvetable
        {
            /// <summary>
            /// ターゲットキャラ
            /// </summary>
            public long target;
            /// <summary>
            /// 強化対象: ステータス, スキル, ホールド
            /// </summary>
            public int genre;
            /// <summary>
            /// 強化対象スキル, ホールドのインデックス
            /// </summary>
            public int index;

            public PostData(long target, int genre, int index)
            {
                this.target = target;
                this.genre = genre;
                this.index = index;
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
                if (!json.GetField(ref genre, "genre"))
                {
                    return false;
                }
                // A missing "index" is not an error; it defaults to 0, so genres that carry no
                // index still parse.
                if (!json.GetField(ref index, "index"))
                {
                    index = 0;
                }
                return true;
            }
            public void Write(JsonTool.Writer writer)
            {
                writer.BeginObject();
                writer.Write("target", target);
                writer.Write("genre", genre);
                writer.Write("index", index);
                writer.EndObject();
            }

        }
    }
}
