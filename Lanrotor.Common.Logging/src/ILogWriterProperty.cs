/*
 * Read-only name and Variant value pair describing one log writer setting.
 */
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging
{
    public interface ILogWriterProperty
    {
        string Name { get; }
        Variant Value { get; }
    }
}
