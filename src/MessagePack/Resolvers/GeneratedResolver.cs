/*
 * Resolves MessagePack formatters for a fixed table of six types. GetFormatter<T> reads a per-type
 * static cache, and that cache's initializer asks the helper, which maps the Type to an integer
 * key and builds the matching formatter. Each T is therefore resolved once per process, and any
 * type outside the table gets a null formatter.
 */
using MessagePack;
using MessagePack.Formatters;
using System;

namespace MessagePack.Resolvers
{
    public class GeneratedResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so callers must go through this
        /// field.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedResolver();

        private GeneratedResolver()
        {

        }

        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.formatter;
        }

        /// <summary>
        /// The CLR runs this static constructor once for each closed T, on first access, so the
        /// lookup and construction happen once and every later call is just a field read.
        /// </summary>
        static class FormatterCache<T>
        {
            public static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> formatter;

            static FormatterCache()
            {
                var f = GeneratedResolverGetFormatterHelper.GetFormatter(typeof(T));
                // When the helper returns null, the field keeps its default null. The cast is
                // sound only because each key in the helper's table maps to a formatter for that
                // same type.
                if (f != null)
                {
                    formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }
    }
}

namespace MessagePack.Resolvers
{
    internal static class GeneratedResolverGetFormatterHelper
    {
        /// <summary>
        /// Maps each supported Type to a switch case index; the capacity of 6 matches the six
        /// entries.
        /// </summary>
        static readonly global::System.Collections.Generic.Dictionary<Type, int> lookup;

        static GeneratedResolverGetFormatterHelper()
        {
            lookup = new global::System.Collections.Generic.Dictionary<Type, int>(6)
            {
                {typeof(global::System.Collections.Generic.Dictionary<int, string>), 0 },
                {typeof(global::System.Collections.Generic.Dictionary<int, int>), 1 },
                {typeof(global::System.Collections.Generic.Dictionary<string, string>), 2 },
                {typeof(global::MessagePack.MessagePackType), 3 },
                {typeof(global::LazyElemData), 4 },
                {typeof(global::ManifestData), 5 },
            };
        }

        internal static object GetFormatter(Type t)
        {
            int key;
            // An unknown type returns null without allocating anything.
            if (!lookup.TryGetValue(t, out key)) return null;

            // Each call builds a new formatter, and FormatterCache keeps the one made for its T.
            // To add a type, add a lookup entry and a case with the same index.
            switch (key)
            {
                case 0: return new global::MessagePack.Formatters.DictionaryFormatter<int, string>();
                case 1: return new global::MessagePack.Formatters.DictionaryFormatter<int, int>();
                case 2: return new global::MessagePack.Formatters.DictionaryFormatter<string, string>();
                case 3: return new global::MessagePack.Formatters.MessagePack.MessagePackTypeFormatter();
                case 4: return new global::MessagePack.Formatters.LazyElemDataFormatter();
                case 5: return new global::MessagePack.Formatters.ManifestDataFormatter();
                default: return null;
            }
        }
    }
}
