using System.Reflection;
using Xunit;

namespace Game.Tests
{
    // Small test-side helpers: JSON written with single quotes, parsing through the classes' own Parse,
    // and setting the private state that a scene would have set.
    static class RuleData
    {
        public static JSONObject J(string json) { return new JSONObject(json.Replace('\'', '"')); }

        public static T Parsed<T>(string json) where T : JsonTool.IJsonConvetable, new()
        {
            T t = new T();
            Assert.True(t.Parse(J(json)), "Parse failed: " + json);
            return t;
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        public static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        // A member method of a game class (a screen's routine or its state), the overload that takes these arguments.
        public static object Call(object target, string method, params object[] args)
        {
            System.Type[] types = System.Array.ConvertAll(args, a => a.GetType());
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, types, null).Invoke(target, args);
        }

        // Runs a test with its own spec table in the encrypted spec cache, then puts back what was there.
        public static void WithSpec(string name, string json, System.Action test)
        {
            string file = dmParams.CachePath + "/spec/" + name;
            byte[] old = System.IO.File.Exists(file) ? System.IO.File.ReadAllBytes(file) : null;
            try
            {
                Assert.True(dmCrypt.WriteToFile("/spec/" + name, json.Replace('\'', '"')));
                test();
            }
            finally
            {
                if (old != null) System.IO.File.WriteAllBytes(file, old); else System.IO.File.Delete(file);
            }
        }

        // The smallest element spec dmElementData.Parse accepts (a monster needs no type sub-object).
        public const string Monster = "'no':2001,'name':'m','division':'Fire','explain':'','damageEffectPos':[0,0,0],"
            + "'initialHp':10,'growMaximumHp':1,'initialAtk':5,'growMaximumAtk':1,'ai':'Normal','iq':1";

        public static dmElementData Elem(dmElementData.ElementType type, int rarity)
        {
            return new dmElementData { type = type, rarity = rarity };
        }
    }
}
