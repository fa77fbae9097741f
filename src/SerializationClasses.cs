/*
 * Wraps a list, a dictionary and a BitArray so Unity's serializer, which does not store
 * dictionaries or bit arrays directly, can write them as plain fields. The dictionary and
 * bit-array wrappers use Unity's callbacks: OnBeforeSerialize flattens the live object into
 * serialized fields, and OnAfterDeserialize rebuilds it from them.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Serialization<T>
{
        [SerializeField]
        List<T> target;
        public List<T> ToList() { return target; }

        public Serialization(List<T> target)
        {
                this.target = target;
        }
}

[Serializable]
public class Serialization<TKey, TValue>
    : ISerializationCallbackReceiver
{
        [SerializeField]
        List<TKey> keys;
        [SerializeField]
        List<TValue> values;

        /// <summary>
        /// Not serialized; after deserialization it stays null until OnAfterDeserialize rebuilds it
        /// from keys and values.
        /// </summary>
        Dictionary<TKey, TValue> target;
        public Dictionary<TKey, TValue> ToDictionary() { return target; }

        public Serialization(Dictionary<TKey, TValue> target)
        {
                this.target = target;
        }

        public void OnBeforeSerialize()
        {
                keys = new List<TKey>(target.Keys);
                // Both lists are built from the same unmodified dictionary, so keys[i] and
                // values[i] belong to the same entry.
                values = new List<TValue>(target.Values);
        }

        public void OnAfterDeserialize()
        {
                // Uses the shorter list, so unmatched trailing keys or values are dropped; a
                // duplicate key makes Add throw ArgumentException.
                var count = Math.Min(keys.Count, values.Count);
                target = new Dictionary<TKey, TValue>(count);
                for (var i = 0; i < count; ++i)
                {
                        target.Add(keys[i], values[i]);
                }
        }
}
[Serializable]
public class SerializationBitArray
    : ISerializationCallbackReceiver
{
        [SerializeField]
        string flags;
        BitArray target;
        public SerializationBitArray(BitArray target)
        {
                this.target = target;
        }
        
		public BitArray ToBitArray() { return target; }

        public void OnBeforeSerialize ()
        {
            StringBuilder sb = new StringBuilder(target.Length); 
            for (int i = 0; i < target.Length; ++i) { 
                // Inserting at the front puts bit 0 last: bits [true, false, false] become "001".
                sb.Insert(0, target[i] ? '1' : '0');
            }
            flags = sb.ToString();
        }

        public void OnAfterDeserialize ()
        {
            target = new BitArray(flags.Length); 
            for (var i = 0; i < flags.Length; ++i){
                // Reverses the write order, so character i maps to bit Length-1-i: "001" sets bit
                // 0 true. Any character other than '1' reads as false.
                target.Set(flags.Length - i - 1, flags[i] == '1');
            }
        }
}
