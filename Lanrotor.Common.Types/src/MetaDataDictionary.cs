/*
 * Stores named Variant values, one MetaData per name, with names matched case-insensitively. Every
 * typed setter goes through the indexer. The indexer replaces any entry whose name matches
 * regardless of case, and reading a missing name returns a Void Variant instead of throwing. The
 * explicit IMetaDataDictionary members forward to the same dictionary and indexer, and enumeration
 * yields the stored MetaData objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 618
namespace Lanrotor.Common.Types
{
    /// <summary>
    /// MetaDataリストを保持するクラスです。大文字小文字を区別しません。
    /// </summary>
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class MetaDataDictionary : IMetaDataDictionary, IEnumerable<MetaData>, IEnumerable
    {
        /// <summary>
        /// 名前比較のストリング比較関数(大文字小文字無視)
        /// </summary>
        internal static EqualityComparer<string> comparer = EqualityComparer<string>.Create((x, y) => string.Compare(x, y, true) == 0, x => StringComparer.OrdinalIgnoreCase.GetHashCode(x));

        /// <summary>
        /// Keyed through comparer, so "Foo" and "FOO" find the same entry; a null name makes
        /// Dictionary throw ArgumentNullException on lookup and on store.
        /// </summary>
        internal Dictionary<string, MetaData> _dic = new Dictionary<string, MetaData>(comparer);

        /// <summary>
        /// 保持しているデータ数
        /// </summary>
        public int Count { get { return _dic.Count; } }

        /// <summary>
        /// 文字列をセットします。同名データがすでに有る場合は上書きされます。
        /// </summary>
        public void SetString(string name, string value) { this[name] = new Variant(value); }
        /// <summary>
        /// 真偽値をセットします。同名データがすでに有る場合は上書きされます。
        /// </summary>
        public void SetBoolean(string name, bool value) { this[name] = new Variant(value); }
        /// <summary>
        /// Int64をセットします。同名データがすでに有る場合は上書きされます。
        /// </summary>
        public void SetInt64(string name, Int64 value) { this[name] = new Variant(value); }
        /// <summary>
        /// Int32をセットします。同名データがすでに有る場合は上書きされます。
        /// </summary>
        public void SetInt32(string name, Int32 value) { this[name] = new Variant(value); }
        /// <summary>
        /// Doubleをセットします。同名データがすでに有る場合は上書きされます。
        /// </summary>
        public void SetDouble(string name, double value) { this[name] = new Variant(value); }
        /// <summary>
        /// Singleをセットします。同名データがすでに有る場合は上書きされます。
        /// </summary>
        public void SetSingle(string name, float value) { this[name] = new Variant(value); }

        /// <summary>
        /// 指定された名前のデータが有るならTrue
        /// </summary>
        public bool Contains(string key)
        {
            return _dic.ContainsKey(key);
        }

        /// <summary>
        /// 指定された名前のベースデータを取得・設定する
        /// </summary>
        public Variant this[string name]
        {
            get
            {
                MetaData meta;
                // A missing name gives a fresh Void Variant rather than null or an exception, so
                // this getter cannot tell a missing entry from one stored as Void; the interface
                // TryGet can.
                if (_dic.TryGetValue(name, out meta))
                {
                    return meta.value;
                }
                else
                {
                    return new Variant(VariantUnion.NewVoid(null));
                }
            }
            set
            {
                // Removing and re-adding, rather than assigning over the old key, makes both the
                // dictionary key and MetaData.name take the latest casing, e.g. setting "Foo" and
                // then "FOO" leaves one entry named "FOO".
                if (_dic.ContainsKey(name))
                {
                    var result = _dic.Remove(name);
                    _dic.Add(name, new MetaData(name, value));
                }
                else
                {
                    _dic.Add(name, new MetaData(name, value));
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields the stored MetaData in the dictionary's own order; changing the dictionary
            // during enumeration makes the enumerator throw InvalidOperationException.
            return _dic.Values.GetEnumerator();
        }

        IEnumerator<MetaData> IEnumerable<MetaData>.GetEnumerator()
        {
            return _dic.Values.GetEnumerator();
        }

        int IMetaDataDictionary.Count
        {
            get
            {
                return _dic.Count;
            }
        }

        Variant IMetaDataDictionary.this[string name]
        {
            get
            {
                // Goes through the public indexer, so reads through the interface also return Void
                // for a missing name.
                var self = this;
                return self[name];
            }
            set
            {
                this[name] = value;
            }
        }

        bool IMetaDataDictionary.Contains(string key)
        {
            return _dic.ContainsKey(key);
        }

        bool IMetaDataDictionary.TryGet(string key, out Variant value)
        {
            MetaData _metaData = null;
            // Unlike the indexer, this reports whether the name exists; on a miss, value is still
            // set to a Void Variant and never left null.
            if (_dic.TryGetValue(key, out _metaData))
            {
                value = _metaData.value;
                return true;
            }
            else
            {
                value = new Variant(VariantUnion.NewVoid(null));
                return false;
            }
        }
    }
}
#pragma warning restore 618
