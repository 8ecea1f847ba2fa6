/*
 * Serializable key-value table for Unity. The pair list is the part Unity saves, and a Dictionary
 * is built from it lazily on first access. Reads and writes go through that Dictionary, so edits
 * stay out of the serialized list until Apply rebuilds the list from the Dictionary. Reset empties
 * both. TPair needs a parameterless constructor so that Apply can create list elements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Serialize
{
    [Serializable]
    public class TableBase<TKey, TValue, TPair> where TPair : KeyAndValue<TKey, TValue>, new()
    {
        [SerializeField]
        protected List<TPair> list;
        protected Dictionary<TKey, TValue> table;

        /// <summary>
        /// Capacity only presizes the list; it holds no entries yet.
        /// </summary>
        public TableBase(int capacity)
        {
            list = new List<TPair>(capacity);
        }

        public TableBase()
        {
            list = new List<TPair>();
        }

        /// <summary>
        /// テーブルを取得します
        /// </summary>
        public Dictionary<TKey, TValue> GetTable()
        {
            // The cache is built once and never rebuilt from the list. Reset replaces it with an
            // empty dictionary rather than null.
            if (this.table == null)
            {
                this.table = ConvertListToDictionary(this.list);
            }
            return this.table;
        }

        public bool TryGetValue(TKey key, out TValue val)
        {
            return GetTable().TryGetValue(key, out val);
        }

        public TValue GetValue(TKey key)
        {
            // A missing key gives default(TValue), such as 0 or null, so it can't be told apart
            // from a stored default; TryGetValue can.
            if (this.GetTable().ContainsKey(key))
            {
                return this.GetTable()[key];
            }
            else
            {
                return default(TValue);
            }
        }
        public void SetValue(TKey key, TValue value)
        {
            // GetTable runs first so the dictionary exists before the indexer or Add below use
            // this.table directly.
            if (this.GetTable().ContainsKey(key))
            {
                this.table[key] = value;
            }
            else
            {
                this.table.Add(key, value);
            }
        }

        public void Reset()
        {
            this.table = new Dictionary<TKey, TValue>();
            this.list = new List<TPair>();
        }

        /// <summary>
        /// データを確定させる
        /// （DictionaryをListに変換）
        /// </summary>
        public void Apply()
        {
            // If nothing has built the table yet, table is null and the list becomes empty, so
            // call GetTable or another accessor first. The new list follows the Dictionary's
            // enumeration order.
            this.list = ConvertDictionaryToList(this.table);
        }

        static Dictionary<TKey, TValue> ConvertListToDictionary(List<TPair> list)
        {
            var result = new Dictionary<TKey, TValue>();
            // Null entries are skipped. A duplicate key makes Dictionary.Add throw
            // ArgumentException, so the list must hold unique keys.
            foreach (TPair p in list)
            {
                KeyAndValue<TKey, TValue> pair = p;
                if (pair != null)
                {
                    result.Add(pair.Key, pair.Value);
                }
            }
            return result;
        }

        static List<TPair> ConvertDictionaryToList(Dictionary<TKey, TValue> table)
        {
            var result = new List<TPair>();
            if (table != null)
            {
                foreach (KeyValuePair<TKey, TValue> pair in table)
                {
                    TPair element = new TPair();
                    element.Key = pair.Key;
                    element.Value = pair.Value;
                    result.Add(element);
                }
            }
            return result;
        }
    }

    [Serializable]
    public class KeyAndValue<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;
    }
}
