namespace Lanrotor.Common.Types
{
    /// <summary>
    /// Named values, looked up by name.
    /// </summary>
    public interface IMetaDataDictionary
    {
        int Count { get; }

        Variant this[string name] { get; set; }

        bool Contains(string key);

        bool TryGet(string key, out Variant value);
    }
}
