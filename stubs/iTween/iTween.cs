// Stand-in for the iTween animation library. ValueTo does not animate: on the next player-loop step it sends the
// "onstart", "onupdate" (with the end value "to") and "oncomplete" messages to their targets, as a tween of zero
// length would, and removes itself. See README.md.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutSine,
        easeOutCirc,
    }

    Hashtable args;

    /// <summary>Pairs of name and value into a Hashtable.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        target.AddComponent<iTween>().args = args;
    }

    void Update()
    {
        if (args == null) return;
        var done = args;
        args = null;
        Send(done, "onstart", done["onstartparams"]);
        // A number tweens as a float, whatever its boxed type.
        var to = done["to"];
        Send(done, "onupdate", to is IConvertible && !(to is string) ? Convert.ToSingle(to) : to);
        Send(done, "oncomplete", done["oncompleteparams"]);
        Destroy(this);
    }

    // The named message to its target (the tween's own object when none is given), as iTween sends it.
    void Send(Hashtable table, string callback, object value)
    {
        var method = table[callback] as string;
        if (string.IsNullOrEmpty(method)) return;
        var target = table[callback + "target"] as GameObject ?? gameObject;
        target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }
}
