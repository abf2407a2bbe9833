using System.ComponentModel;
using Lanrotor.Common.Logging.Serialization;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// A log writer that reports changes of its settings and saves them to a
    /// <see cref="LogWriterContract"/>.
    /// </summary>
    public interface ISerializableLogWriter
        : ILogWriter,
          INotifyPropertyChanged,
          ISerializable<LogWriterContract>
    {
    }
}
