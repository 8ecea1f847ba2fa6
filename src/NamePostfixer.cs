/*
 * Produces letter postfixes from a counter read as base 27. Digit 0 and digit 1 both map to 'A',
 * and each read of postfix advances the counter. GetPostfixCounter turns a postfix back into a
 * counter value, reading each letter as its offset from 'A' plus one.
 */
using UnityEngine;
using System.Text;

public class NamePostfixer
{
    const string alphabet = "AABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private int counter_;


    public int counter { get { return counter_; } }

    public string postfix {  get { return GetPostfix( counter_ = counter_ + 1 ); } }

    public string GetPostfix(int c)
    {
        bool frag = false;
        int start = c;

        var buffer = new StringBuilder();
        int r;
        do
        {
            c = System.Math.DivRem(c, NamePostfixer.alphabet.Length, out r);
            if ( r == 0 )
            {
                // A zero digit sets frag, and the counter skips ahead to the value the postfix reads
                // as, so that value is not reused.
                frag = true;
            }
            buffer.Append(NamePostfixer.alphabet.Substring(r, 1));
        } while( c > 0 );

        var buff = new StringBuilder();
        for (int i = buffer.Length - 1; i >= 0; --i)
        {
            buff.Append(buffer[i]);
        }

        // For example, 27 gives "AA", which reads back as 28, so counter_ moves to 28 and the next
        // postfix comes from 29 ("AB"). Without this, 28 would produce "AA" a second time.
        if ( frag )
        {
            counter_ += GetPostfixCounter(buff.ToString()) - start;
        }

        return buff.ToString();
    }

    public static int GetPostfixCounter(string postfix)
    {
        int result = 0;
        int mul = 1;
        
        for ( int i = postfix.Length - 1; i >= 0; --i)
        {
            var n = postfix[i]- 'A' + ( i == postfix.Length ? 0 : 1 );
            result += n * mul;
            mul *= alphabet.Length;
        }
        return result;
    }

    public void Reset()
    {
        counter_ = 0;
    }
}
