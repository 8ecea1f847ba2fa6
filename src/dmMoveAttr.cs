/*
 * Holds a movement speed plus an optional set of movement tags, and converts both to and from
 * JSON. The tag set stays null until a tag is first enabled or parsed, and tag queries treat null
 * as no tags. Equality, hashing, cloning and text output all work from the same speed and tag-set
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Text;


/// <summary>
/// 移動に関するパラメータ
/// </summary>
public class dmMoveAttr : JsonTool.IJsonConvetable, ICloneable
{
    /// <summary>
    /// Max is not a movement kind; Parse uses it as the starting value, so an entry that fails to
    /// parse is not added.
    /// </summary>
    public enum Tag
    {
        Flight = 0,
        Phantom,
        Transporter,    // 天空転送イベントあり
        Aquatic,            // 水棲
        Fixed,                // 向き固定
        Max,
    };

    /// <summary>
    /// Returns a display label for each tag; Max and any value outside the enum fall through to a
    /// shared fallback label.
    /// </summary>
    public static string AttrToString(Tag tag)
    {
        switch (tag)
        {
            case Tag.Flight:
                return "飛行";

            case Tag.Phantom:
                return "幽霊";

            case Tag.Transporter:
                return "転送可";

            case Tag.Aquatic:
                return "水棲";

            case Tag.Fixed:
                return "向き固定";

            default:
                break;
        }

        return "不明";
    }


    public float speed;
    public HashSet<Tag> tags;

    public dmMoveAttr()
    {
    }

    public bool isFlight
    {
        get { return isEnableTag(Tag.Flight); }
    }

    public bool isPhantom
    {
        get { return isEnableTag(Tag.Phantom); }
    }

    public bool isTransporter
    {
        get { return isEnableTag(Tag.Transporter); }
    }

    public bool isFixed
    {
        get { return isEnableTag(Tag.Fixed); }
    }

    public bool isEnableTag(Tag tag)
    {
        // A set that was never created reports every tag as off.
        if (tags == null)
        {
            return false;
        }
        return tags.Contains(tag);
    }

    /// <summary>
    /// Enabling creates the set on first use; disabling only removes from an existing set, so it
    /// can leave an empty, non-null set behind.
    /// </summary>
    public void SetTag(Tag tag, bool enable = true)
    {
        if (enable)
        {
            if (tags == null)
            {
                tags = new HashSet<Tag>();
            }
            tags.Add(tag);
        }
        else
        {
            if (tags != null)
            {
                tags.Remove(tag);
            }
        }
    }

    public override int GetHashCode()
    {
        // Only speed is hashed, which keeps hashes consistent with Equals because equal objects
        // always have equal speed.
        return speed.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null || this.GetType() != obj.GetType())
        {
            return false;
        }

        dmMoveAttr target = (dmMoveAttr)obj;
        if (!speed.Equals(target.speed))
        {
            return false;
        }

        // A null set and an empty set count as different, so an object whose tags were cleared
        // does not equal one that never had tags.
        if ((tags != null) && (target.tags != null))
        {
            // Tag sets are compared by their contents.
            return tags.SetEquals(target.tags);
        }
        if ((tags == null) && (target.tags == null))
        {
            return true;
        }

        return false;
    }

    public bool Equals(dmMoveAttr other)
    {
        // Same rules as the object overload, except that there is no exact-type check.
        if (other == null)
        {
            return false;
        }

        if (!speed.Equals(other.speed))
        {
            return false;
        }

        if ((tags != null) && (other.tags != null))
        {
            return tags.SetEquals(other.tags);
        }
        if ((tags == null) && (other.tags == null))
        {
            return true;
        }

        return false;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("MOVE[");
        // Example: speed 2 with Flight gives "MOVE[2,Flight]"; set order is not fixed, so several
        // tags may print in any order.
        sb.Append(speed);
        if (tags != null)
        {
            foreach (var it in tags)
            {
                sb.Append(",");
                sb.Append(it.ToString());
            }
        }
        sb.Append("]");

        return sb.ToString();
    }

    /// <summary>
    /// JSONファイルからの読み込み
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public bool Parse(JSONObject json)
    {
        if (!json.IsObject)
        {
            return false;
        }
        // speed is required; without it Parse fails before the tags are touched.
        if (!json.GetField(ref speed, "speed"))
        {
            return false;
        }

        // tags は必須ではない
        if (tags != null)
        {
            // The existing set is cleared rather than replaced, so tags from a previous parse do
            // not survive a new one.
            tags.Clear();
        }
        if (json.HasField("tags"))
        {
            JSONObject t = json["tags"];
            // tags may be a single string or an array. Unrecognized names are skipped without
            // failing the parse, and an empty array leaves the cleared set as it is.
            if (t.IsString)
            {
                Tag tag = Tag.Max;
                if (JsonTool.TryParse(t, ref tag))
                {
                    if (tags == null)
                    {
                        tags = new HashSet<Tag>();
                    }
                    tags.Add(tag);
                }
            }
            else if (t.IsArray && (t.list.Count > 0))
            {
                foreach (var it in t.list)
                {
                    Tag tag = Tag.Max;
                    if (JsonTool.TryParse(it, ref tag))
                    {
                        if (tags == null)
                        {
                            tags = new HashSet<Tag>();
                        }
                        tags.Add(tag);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// JSONへの書き出し
    /// </summary>
    /// <param name="writer"></param>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        writer.Write("speed", speed);
        writer.Write("tags", tags);
        writer.EndObject();
    }

    /// <summary>
    /// クローン
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
        dmMoveAttr clone = new dmMoveAttr();

        clone.speed = speed;

        // Copies the tags into a new set so the clone does not share them with this object; an
        // empty set is cloned as null, which Equals treats as different.
        if ((tags != null) && (tags.Count > 0))
        {
            clone.tags = new HashSet<Tag>();
            foreach (var it in tags)
            {
                clone.tags.Add(it);
            }
        }

        return clone;
    }
}
