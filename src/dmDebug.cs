/*
 * Wraps Unity's Debug logging and adds Pop, which hands a message to the callback stored by
 * SetPopCall. Every method carries Conditional("OUTPUT_DEBUGLOG"). Without that symbol, calls
 * vanish along with their argument expressions, and no callback is ever stored.
 */
using System;
using System.Diagnostics;
using UnityEngine.UI;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class dmDebug {

    [Conditional("OUTPUT_DEBUGLOG")]
    static public void Log(string msg) {
        Debug.Log(msg);
    }

    [Conditional("OUTPUT_DEBUGLOG")]
    static public void LogError(string msg) {
        Debug.LogError(msg);
    }

    [Conditional("OUTPUT_DEBUGLOG")]
    static public void LogWarning(string msg) {
        Debug.LogWarning(msg);
    }

    static private System.Action<string> pop_call = null;
    [Conditional("OUTPUT_DEBUGLOG")]
    static public void Pop(string format, params object[] args) {

        if(pop_call != null) {
            // With no args, the format text is passed as is, so braces in it need no escaping.
            pop_call((args.Length <= 0)? format : string.Format(format, args));
        }
        
    }
    [Conditional("OUTPUT_DEBUGLOG")]
    static public void Pop(object message) {

        if(pop_call != null) {
            pop_call(message.ToString());
        }

    }

    [Conditional("OUTPUT_DEBUGLOG")]
    public static void SetPopCall(System.Action<string> call) {
        pop_call = call;
    }
}
