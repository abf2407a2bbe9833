namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// An object whose settings can be saved to a contract and restored from one.
    /// </summary>
    /// <typeparam name="T">Type of the contract.</typeparam>
    public interface ISerializable<T>
    {
        T GetSerializationContract();

        void Apply(T contract);
    }
}
