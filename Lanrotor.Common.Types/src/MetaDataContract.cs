/*
 * Converts a MetaData into its data-contract form. The name is copied unchanged, and the value
 * becomes a VariantContract, which keeps the value's AsString text together with its VariantType.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable 618
namespace Lanrotor.Common.Types
{
    /// <summary>
    /// MetaDataクラスのシリアライザで使用されます。
    /// </summary>
    [Serializable]
    [DataContract]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class MetaDataContract
    {
        /// <summary>
        /// メタデータを作成します。
        /// </summary>
        public static MetaDataContract Create(MetaData meta)
        {
            // A null meta throws NullReferenceException when its fields are read.
            return new MetaDataContract(meta.name, meta.value);
        }

        internal VariantContract _value = null;
        internal string _name = null;

        public MetaDataContract(string name, Variant value)
        {
            _name = name;
            _value = VariantContract.Create(value);
        }
    }
}
#pragma warning restore 618
