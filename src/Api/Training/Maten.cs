/*
 * Sends a request for one character by number and applies the reply to dmPlayer.Instance. The
 * constructor clones the character and copies the player's points before the call, so both
 * pre-request states stay available to the caller. Parse reads the new points and a freshly built
 * character and collects display data for each returned item. It then swaps the character into the
 * player's dictionary, replaces the points and reconciles item counts.
 */
using System.Collections.Generic;

namespace Api.Training
{
    /// <summary>
    /// 魔展の使用
    /// </summary>
    public class Maten : ApiBase
    {
        dmCharacter afterChara_;
        dmCharacter beforeChara_;
        dmGamePoint beforePoint_;
        /// <summary>
        /// Filled by Parse with item master data for the returned items; items that have no master
        /// entry are left out.
        /// </summary>
        List<dmItemData> materials_ = new List<dmItemData>();

        public Maten(dmCharacter chara)
        {
            SetPostData(new PostData(chara.characterNo));
            beforeChara_ = chara.Clone();

            beforePoint_ = new dmGamePoint();
            beforePoint_.CopyFrom(dmPlayer.Instance.point);
        }

        public override string endPoint => "/training/maten";
        public override Method method => Method.Post;

        /// <summary>
        /// 魔展後のキャラ状態
        /// </summary>
        public dmCharacter afterChara => afterChara_;
        public dmCharacter beforeChara => beforeChara_;
        public dmGamePoint beforePoint => beforePoint_;
        public IEnumerable<dmItemData> materials => materials_;

        public override bool Parse(JSONObject json)
        {
            if (!json.IsObject)
            {
                return false;
            }

            // 処理後のポイント数値
            dmGamePoint point = new dmGamePoint();
            // Points and the character are parsed into new objects first, and the player is
            // modified only after points, target and items have all parsed, so a malformed reply
            // returns false with player state untouched.
            if (!point.Parse(json["point"]))
            {
                return false;
            }

            // 処理後のキャラ情報
            afterChara_ = new dmCharacter();
            if (!afterChara_.Parse(json["target"]))
            {
                return false;
            }

            // ここから先のキャラ情報、ポイント情報の取得はなし

            // 処理後のアイテム情報取得
            List<dmItemSet> itemSetList = new List<dmItemSet>();
            if (!JsonTool.ParseList<dmItemSet>(json["items"], ref itemSetList))
            {
                return false;
            }
            foreach (dmItemSet item in itemSetList)
            {
                dmItemData data = dmItemDataSet.Get().Find(item.no);
                if (data != null)
                {
                    // 表示用に素材内容取得
                    materials_.Add(data);
                }
            }

            var player = dmPlayer.Instance;

            // キャラ情報の変更
            player.characters.Remove(beforeChara.characterNo);
            player.characters.Add(afterChara.characterNo, afterChara);

            // ポイントを更新
            player.point = point;

            // アイテム情報を更新
            foreach (dmItemSet item in itemSetList)
            {
                dmItemSet itemSet = null;
                if (player.items.TryGetValue(item.no, out itemSet))
                {
                    if (item.number > 0)
                    {// 素材消費後の個数が0より大きい場合には、アイテム情報を更新
                        itemSet.number = item.number;
                    }
                    else
                    {   // 素材分のアイテムがすべて消費された
                        player.items.Remove(item.no);
                    }
                }
                else if (item.number > 0)
                {   // もともとなかったが付与された
                    player.items.Add(item.no, item);
                }
            }

            return true;
        }

        public override void Write(JsonTool.Writer writer)
        {
        }

        /// <summary>
        /// Request body holding only the character number, under "target".
        /// </summary>
        private class PostData : JsonTool.IJsonConvetable
        {
            long target;

            public PostData(long target)
            {
                this.target = target;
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
                return true;
            }

            public void Write(JsonTool.Writer writer)
            {
                writer.BeginObject();
                writer.Write("target", target);
                writer.EndObject();
            }
        }
    }
}
