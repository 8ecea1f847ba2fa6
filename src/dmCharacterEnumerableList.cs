/*
 * Turns a sequence of character IDs into the player's dmCharacter objects, looking each ID up in
 * dmPlayer.Instance.characters as it is read. It can also substitute a given friend character at
 * one position. Each GetEnumerator call wraps a fresh enumerator over the ID sequence, so the list
 * can be walked again and lookups reflect the dictionary at read time.
 */
using System.Collections;
using System.Collections.Generic;

public class dmCharacterEnumerableList : IEnumerable<dmCharacter> {
    IEnumerable<long> charalist_;
    int friend_index_;
    dmCharacter friend_chara_;

    public dmCharacterEnumerableList(IEnumerable<long> charalist, int friend_index=0, dmCharacter friend_chara=null)
    {
        charalist_ = charalist;
        friend_index_ = friend_index;
        friend_chara_ = friend_chara;
    }

    public IEnumerator<dmCharacter> GetEnumerator()
    {
        return new CharacterEnumerator(charalist_.GetEnumerator(), friend_index_, friend_chara_);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new CharacterEnumerator(charalist_.GetEnumerator(), friend_index_, friend_chara_);   
    }

    public class CharacterEnumerator : IEnumerator<dmCharacter>
    {
        IEnumerator<long> charalist_;
        int friend_index_;
        dmCharacter friend_chara_;
        /// <summary>
        /// Zero-based position of the current item; it is -1 before the first successful MoveNext.
        /// </summary>
        int current_;

        public CharacterEnumerator(IEnumerator<long> charalist, int friend_index, dmCharacter friend_chara)
        {
            charalist_ = charalist;
            friend_index_ = friend_index;
            friend_chara_ = friend_chara;
            current_ = -1;
        }

        public dmCharacter Current
        {
            get
            {
                // Example: IDs 10, 20 and 30 with friend_index 1 give character 10, the friend,
                // then character 30. The ID at the friend slot is consumed but never looked up,
                // and with the default index 0 a friend replaces the first entry.
                if (current_ == friend_index_ && friend_chara_ != null)
                {
                    return friend_chara_;
                }
                long id = charalist_.Current;
                dmCharacter chara = null;
                // An ID missing from the dictionary yields null rather than an exception, so
                // callers must expect null items.
                if (!dmPlayer.Instance.characters.TryGetValue(charalist_.Current, out chara))
                {
                    return null;
                }
                return chara;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                if (current_ == friend_index_ && friend_chara_ != null)
                {
                    return friend_chara_;
                }
                long id = charalist_.Current;
                dmCharacter chara = null;
                if (!dmPlayer.Instance.characters.TryGetValue(charalist_.Current, out chara))
                {
                    return null;
                }
                return chara;
            }
        }

        public bool MoveNext()
        {
            bool res = charalist_.MoveNext();
            if (res)
            {
                current_ += 1;
            }
            return res;
        }

        public void Reset()
        {
            charalist_.Reset();
            current_ = -1;
        }

        public void Dispose()
        {
            charalist_.Dispose();
            charalist_ = null;
            friend_chara_ = null;
        }
    }
}
