using System;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// A named value held by a <see cref="MetaDataDictionary"/>.
    /// </summary>
    [Serializable]
    public class MetaData
    {
        public readonly string name;
        public readonly Variant value;

        public MetaData(string name, Variant value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
