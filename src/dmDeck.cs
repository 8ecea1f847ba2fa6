/*
 * Stores a deck as four arrays of DeckSize numbers: character numbers for daemon, monster and
 * gimmick slots, and master skill numbers, with 0 marking an empty slot. The getters resolve these
 * numbers through the dictionaries on dmPlayer.Instance and return null when a number is not
 * found. An optional friend character, held as an object outside the arrays, overrides daemon slot
 * FriendDeckNo and is not written to JSON. Parse zeroes any number absent from those dictionaries,
 * so dmPlayer.Instance must be filled before parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class dmDeck : JsonTool.IJsonConvetable, System.ICloneable
{
    /// <summary>
    /// Length of every slot array. Parse requires each JSON list to have at least this many entries
    /// and reads exactly this many.
    /// </summary>
    public const int DeckSize = 5;
    /// <summary>
    /// The daemon slot that the friend character takes over while one is set.
    /// </summary>
    private const int FriendDeckNo = 4;

    public string name;
    public int index;
    private dmCharacter friend_;
    /// <summary>
    /// The arrays are only ever filled in place, never replaced, so their length stays DeckSize.
    /// </summary>
    private long[] daemonList_      = new long[DeckSize];
    private long[] monsterList_     = new long[DeckSize];
    private long[] gimmickList_     = new long[DeckSize];
    private int[]  masterskillList_ = new int[DeckSize];

    public dmDeck()
    {
    }

    /// <summary>
    /// Passing null turns the override off. The daemon array is not touched, so the number stored
    /// in slot FriendDeckNo shows again once the friend is cleared.
    /// </summary>
    public void SetFriendChara( dmCharacter chara )
    {
        friend_ = chara;
    }

    public bool isUseFriendChara
    {
        get
        {
            return friend_ != null;
        }
    }
    public dmCharacter friendChara
    {
        get
        {
            return friend_;
        }
    }

    /// <summary>
    /// The friend check runs before the range check, so while a friend is set, slot 4 returns it
    /// whatever daemonList_[4] holds. Other indices out of range, or numbers not found in
    /// dmPlayer.Instance.characters, give null.
    /// </summary>
    public dmCharacter daemon(int idx)
    {
        if (friend_ != null && idx == FriendDeckNo)
        {
            return friend_;
        }

        if (idx < 0 || idx >= daemonList_.Length)
        {
            return null;
        }

        dmCharacter chara = null;
        if (! dmPlayer.Instance.characters.TryGetValue(daemonList_[idx], out chara)){
            return null;
        }
        return chara;
    }

    /// <summary>
    /// Stores only characterNo, so later reads get whatever object dmPlayer.Instance.characters
    /// holds for that number. Passing null writes 0, and an index outside 0..DeckSize-1 is ignored
    /// silently. Writing slot 4 while a friend is set changes the stored number, but daemon(4)
    /// keeps returning the friend.
    /// </summary>
    public void daemon(int idx, dmCharacter newdaemon)
    {
        if (idx >= 0 && idx < DeckSize)
        {
            if (newdaemon != null)
            {
                daemonList_[idx] = newdaemon.characterNo;
            }
            else
            {
                daemonList_[idx] = 0;
            }
        }
    }

    /// <summary>
    /// Same rules as the daemon setter, with no friend slot.
    /// </summary>
    public void monster(int idx, dmCharacter newmonster)
    {
        if (idx >= 0 && idx < DeckSize)
        {
            if (newmonster != null)
            {
                monsterList_[idx] = newmonster.characterNo;
            }
            else
            {
                monsterList_[idx] = 0;
            }
        }
    }

    public void gimmick(int idx, dmCharacter newgimmick)
    {
        if (idx >= 0 && idx < DeckSize)
        {
            if (newgimmick != null)
            {
                gimmickList_[idx] = newgimmick.characterNo;
            }
            else
            {
                gimmickList_[idx] = 0;
            }
        }
    }

    public void masterskill(int idx, dmMasterSkillData newmasterskill)
    {
        if (idx >= 0 && idx < DeckSize)
        {
            if (newmasterskill != null)
            {
                masterskillList_[idx] = newmasterskill.no;
            }
            else
            {
                masterskillList_[idx] = 0;
            }
        }
    }

    /// <summary>
    /// Resolves the same way as daemon(idx), but without the friend override.
    /// </summary>
    public dmCharacter monster(int idx)
    {
        if (idx < 0 || idx >= monsterList_.Length)
        {
            return null;
        }

        dmCharacter chara = null;
        if (!dmPlayer.Instance.characters.TryGetValue(monsterList_[idx], out chara))
        {
            return null;
        }
        return chara;
    }

    public dmCharacter gimmick(int idx)
    {
        if (idx < 0 || idx >= gimmickList_.Length)
        {
            return null;
        }

        dmCharacter chara = null;
        if (!dmPlayer.Instance.characters.TryGetValue(gimmickList_[idx], out chara))
        {
            return null;
        }
        return chara;
    }

    /// <summary>
    /// Looks the number up in dmPlayer.Instance.masterskills instead of characters.
    /// </summary>
    public dmMasterSkillData masterskill(int idx)
    {
        if (idx < 0 || idx >= masterskillList_.Length)
        {
            return null;
        }

        dmMasterSkillData masterskill_data = null;
        if (!dmPlayer.Instance.masterskills.TryGetValue(masterskillList_[idx], out masterskill_data))
        {
            return null;
        }
        return masterskill_data;
    }

    /// <summary>
    /// Passes the raw numbers to dmCharacterEnumerableList together with the friend slot index and
    /// the friend; monster() and gimmick() pass 0 and null instead.
    /// </summary>
    public IEnumerable<dmCharacter> daemons()
    {
        return new dmCharacterEnumerableList(daemonList_ , FriendDeckNo, friendChara);
    }

    public IEnumerable<dmCharacter> monster()
    {
        return new dmCharacterEnumerableList(monsterList_, 0, null);
    }
    public IEnumerable<dmCharacter> gimmick()
    {
        return new dmCharacterEnumerableList(gimmickList_, 0, null);
    }
    public IEnumerable<dmMasterSkillData> masterskills()
    {
       return new dmMasterSkillEnumerableList(masterskillList_);
    }
    
    /// <summary>
    /// Chooses the array by the character's element type and compares raw numbers with characterNo.
    /// chara must not be null, because its elem is read first. The friend is found only if its
    /// number is also stored in the daemon array. Types other than the three listed return false.
    /// </summary>
    public bool ContainsCharacter( dmCharacter chara)
    {
        switch (chara.elem.type)
        {
            case dmElementData.ElementType.Daemon:
                foreach (long no in daemonList_)
                {
                    if (no == chara.characterNo)
                    {
                        return true;
                    }
                }
                break;
                case dmElementData.ElementType.Monster:
                foreach (long no in monsterList_)
                {
                    if (no == chara.characterNo)
                    {
                        return true;
                    }
                }
                break;
                case dmElementData.ElementType.Gimmick:
                foreach (long no in gimmickList_)
                {
                    if (no == chara.characterNo)
                    {
                        return true;
                    }
                }
                break;
        }

        return false;
    }
    
    /// <summary>
    /// Compares raw numbers with skill.no, so a skill numbered 0 would match any empty slot; skill
    /// must not be null.
    /// </summary>
    public bool ContainsMasterSkill(dmMasterSkillData skill)
    {
        foreach (int no in masterskillList_)
        {
            if (no == skill.no)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike ContainsCharacter, this goes through the resolved enumerations and matches by
    /// baseElementNo. It answers whether any character of the same base element sits in that slot
    /// group, not whether this exact character does. Null entries are skipped.
    /// </summary>
    public bool ContainsElement( dmCharacter chara )
    {
       switch( chara.elem.type)
       {
           case dmElementData.ElementType.Daemon:
               foreach (dmCharacter c in daemons())
               {
                   if( c == null )
                   {
                       continue;
                   }
                   if (c.baseElementNo == chara.baseElementNo)
                   {
                       return true;
                   }
               }
           break;
           case dmElementData.ElementType.Monster:
               foreach (dmCharacter c in monster())
               {
                   if( c == null )
                   {
                       continue;
                   }
                   if (c.baseElementNo == chara.baseElementNo)
                   {
                       return true;
                   }
               }
           break;
           case dmElementData.ElementType.Gimmick:
               foreach (dmCharacter c in gimmick())
               {
                   if( c == null )
                   {
                       continue;
                   }
                   if (c.baseElementNo == chara.baseElementNo)
                   {
                       return true;
                   }
               }
           break;
        }

        return false;
    }
    
    /// <summary>
    /// index is required. name defaults to an empty string, and each list is zeroed when its field
    /// is absent. A failure returns false at once, leaving the fields and lists parsed before it
    /// already overwritten and later ones unchanged. friend_ is never touched.
    /// </summary>
    public bool Parse( JSONObject json )
    {
        if( !json.IsObject )
        {
            return JsonTool.Log( "must be object", false );
        }

        if (!json.HasField("index")) { return JsonTool.Log("not found:index", false); }
        if (!json.GetField( ref index , "index")) { return JsonTool.Log("broken: index", false); }

        if (json.HasField("name"))
        {
            if (!json.GetField(ref name, "name")) { return JsonTool.Log("broken: name", false); }
        }
        else
        {
            name = string.Empty;
        }

        if (json.HasField("daemon"))
        {
            if (!ParseCharaList( json["daemon"] , ref daemonList_ ))
            {
                return false;
            }
        }
        else
        {
            ClearList( ref daemonList_ );
        }

        if (json.HasField("monster"))
        {
            if (!ParseCharaList(json["monster"], ref monsterList_))
            {
                return false;
            }
        }
        else
        {
            ClearList(ref monsterList_);
        }

        if (json.HasField("gimmick"))
        {
            if (!ParseCharaList(json["gimmick"], ref gimmickList_))
            {
                return false;
            }
        }
        else
        {
            ClearList(ref gimmickList_);
        }

        if (json.HasField("masterskill"))
        {
            if (!ParseMasterSkillList(json["masterskill"], ref masterskillList_))
            {
                return false;
            }
        }
        else
        {
            ClearList(ref masterskillList_);
        }

        return true;
    }

    /// <summary>
    /// Needs an array of at least DeckSize numbers; entries past DeckSize are ignored. A non-zero
    /// number missing from dmPlayer.Instance.characters is logged and stored as 0 instead of
    /// failing the parse. For example, [12, 0, 99, 0, 0] with 99 unknown becomes [12, 0, 0, 0, 0].
    /// When a later entry is not a number, the entries before it have already been written.
    /// </summary>
    private bool ParseCharaList( JSONObject json , ref long [] list)
    {
        if( json.IsNull || !json.IsArray )
        {
            return JsonTool.Log( "broken", false );
        }
        if( json.list.Count < DeckSize )
        {
            return JsonTool.Log( "not enough", false );
        }

        for (int i = 0; i < DeckSize; ++i)
        {
            if (!json.list[i].IsNumber) { return JsonTool.Log("must be number", false); }
            list[i] = json.list[i].i;

            if (list[i] != 0 && !dmPlayer.Instance.characters.ContainsKey(list[i]))
            {
                Debug.LogError("NOT FOUND CHARACTER:" + list[i] );
                list[i] = 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Same rules as ParseCharaList, checking each number against dmPlayer.Instance.masterskills
    /// and casting it to int.
    /// </summary>
    private bool ParseMasterSkillList(JSONObject json, ref int[] list)
    {
        if (json.IsNull || !json.IsArray)
        {
            return JsonTool.Log("broken", false);
        }
        if (json.list.Count < DeckSize)
        {
            return JsonTool.Log("not enough", false);
        }

        for (int i = 0; i < DeckSize; ++i)
        {
            if (!json.list[i].IsNumber) { return JsonTool.Log("must be number", false); }
            list[i] = (int)json.list[i].i;

            if (list[i] != 0 && !dmPlayer.Instance.masterskills.ContainsKey(list[i]))
            {
                Debug.LogError("NOT FOUND MASTERSKILL:" + list[i]);
                list[i] = 0;
            }
        }

        return true;
    }


    /// <summary>
    /// Zeroes the array in place, keeping the same array object and its DeckSize length.
    /// </summary>
    private void ClearList( ref long[] list)
    {
        for (int i = 0; i < list.Length; ++i)
        {
            list[i] = 0;
        }
    }
    private void ClearList( ref int[] list)
    {
        for (int i = 0; i < list.Length; ++i)
        {
            list[i] = 0;
        }
    }

    /// <summary>
    /// Every array is written with all DeckSize entries, zeros included, which meets the length
    /// checks in ParseCharaList and ParseMasterSkillList when the data is read back.
    /// </summary>
    public void Write( JsonTool.Writer writer )
    {
        writer.BeginObject();
        writer.Write("name", name);
        writer.Write("index" , index);
        writer.Write("daemon" , daemonList_);
        writer.Write("monster" , monsterList_);
        writer.Write("gimmick" , gimmickList_);
        writer.Write("masterskill" , masterskillList_);
        writer.EndObject();
    }

    /// <summary>
    /// The arrays are copied element by element into the new deck's own arrays, so changing a slot
    /// on the clone leaves this deck as it was.
    /// </summary>
    public object Clone()
    {
        dmDeck p = new dmDeck();
        p.name = name;
        p.index = index;
        p.friend_ = friend_;
        daemonList_.CopyTo( p.daemonList_ , 0 );
        monsterList_.CopyTo( p.monsterList_ , 0 );
        gimmickList_.CopyTo( p.gimmickList_ , 0 );
        masterskillList_.CopyTo(p.masterskillList_, 0);
        return p;
    }

    /// <summary>
    /// Prints a header line, then one line each for daemons, monsters and gimmicks; master skills
    /// are not listed. The comma is added before the null check, so if the enumeration yields null
    /// for empty slots, filled slots 0 and 2 print as "a,,b,,".
    /// </summary>
    public override string ToString()
    {
        string txt = "[dmDeck:" + index + "]" + name + "\n";

        bool f = true;
        foreach( dmCharacter p in daemons() )
        {
            if (f) { f = false; } else { txt += ","; }
            if (p == null) { continue; }
            txt += p.characterNo +":"+ p.name + "(" + p.level + ")" ;
        }
        txt += "\n";

        f = true;
        foreach( dmCharacter p in monster() )
        {
            if (f) { f = false; } else { txt += ","; }
            if (p == null) { continue; }
            txt += p.characterNo +":"+ p.name + "(" + p.level + ")" ;
        }
        txt += "\n";

        f = true;
        foreach( dmCharacter p in gimmick() )
        {
            if (f) { f = false; } else { txt += ","; }
            if (p == null) { continue; }
            txt += p.characterNo +":"+ p.name + "(" + p.level + ")" ;
        }
        return txt;
    }
}
