using System;
using System.ComponentModel;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging.Serialization;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Applies prefix to message before passing it to the underlying writer.
    /// </summary>
    public sealed class Originator
        : ISerializableLogWriter,
          IDisposable
    {
        #region Fields
        private readonly ILogWriter _writer;
        private readonly SeverityMap _map;
        private readonly Property<string> _prefix;
        private PropertyChangedEventHandler _handler;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates instance of type <see cref="Originator"/>.
        /// </summary>
        /// <param name="writer">Base writer to write messages to.</param>
        /// <param name="name">Name of the writer.</param>
        /// <param name="map">Severity map contains initial state of writers severities</param>
        public Originator(ILogWriter writer, string name, IReadOnlySeverityMap map)
        {
            Contract.ArgumentNotNull(writer, nameof(writer));
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(map, nameof(map));
            Contract.Argument(name.IsVisible(), nameof(name));

            this.Name = name;
            this._writer = writer;
            // The prefix starts out as the writer's name. Its change callback raises a
            // notification on its own.
            this._prefix = new Property<string>(NameOf<Originator>.Member(t => t.Prefix), name,
                property => this.NotifyPropertyChanged(property));
            this._map = new SeverityMap(map.State);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets writer name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Prefix applied to messages.
        /// </summary>
        public string Prefix
        {
            get => (string) this._prefix;
            set
            {
                // The new prefix must pass IsVisible, so a null or non-visible value is rejected
                // before any change.
                Contract.Argument(value.IsVisible(), nameof(value));

                if (this._prefix.Value != value)
                {
                    // Setting the value may already notify through the property callback; the
                    // explicit notification that follows can therefore fire a second time for one
                    // change.
                    this._prefix.Value = value;
                    this.NotifyPropertyChanged(NameOf<Originator>.Member(t => t.Prefix));
                }
            }
        }
        #endregion

        #region ISerializableLogWriter...
        /// <summary>
        /// Gets severity map.
        /// </summary>
        public IReadOnlySeverityMap SeverityMap => this._map;

        /// <summary>
        /// Notifies when one of properties has changed.
        /// </summary>
        public event EventHandler<LogWriterPropertyChangedEventArgs<Originator>> PropertyChanged;

        /// <summary>
        /// Enables or disables writes mode to specified severity.
        /// </summary>
        /// <param name="severity">Severity to change.</param>
        /// <param name="enable">Enables or disables log mode.</param>
        public void Enable(Severity severity, bool enable)
        {
            if (this._map.GetState(severity) != enable)
            {
                this._map.SetState(severity, enable);
                this.NotifyPropertyChanged(NameOf<Originator>.Member(x => x.SeverityMap));
            }
        }

        /// <summary>
        /// Enable or disable severity.
        /// </summary>
        /// <param name="map">Map of severities state.</param>
        public void Enable(IReadOnlySeverityMap map)
        {
            Contract.ArgumentNotNull(map, nameof(map));
            if (this._map.State != map.State)
            {
                this._map.SetState(map.State);
                this.NotifyPropertyChanged(nameof(this.SeverityMap));
            }
        }

        /// <summary>
        /// Gets state of severity.
        /// </summary>
        /// <param name="severity">Severity to get state of.</param>
        /// <returns>The severity state.</returns>
        public bool IsEnabled(Severity severity) => this._map.GetState(severity) && this._writer.IsEnabled(severity);

        /// <summary>
        /// Apply contract to the writer.
        /// </summary>
        /// <param name="contract">Contract to apply.</param>
        public void Apply(LogWriterContract contract)
        {
            Contract.ArgumentNotNull(contract, nameof(contract));

            if (contract.SeverityMask.HasValue)
            {
                this.Enable(new SeverityMap(contract.SeverityMask.Value));
            }

            if (contract.Properties != null)
            {
                var prefixName = nameof(this.Prefix);
                // Only the first property named Prefix is used; any other property in the contract
                // is ignored.
                var prefixDomValueContract = contract.Properties.FirstOrDefault(property => property.Name == prefixName);
                if (prefixDomValueContract != null)
                {
                    // This goes through the Prefix setter, so a non-visible value in the contract
                    // throws.
                    this.Prefix = prefixDomValueContract.Value.ValueAsString;
                }
            }
        }
        #endregion

        #region Disposing pattern
        /// <summary>
        /// Disposing only drops the INotifyPropertyChanged subscribers; typed PropertyChanged
        /// subscribers stay attached.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._handler = null;
            }
        }

        #endregion

        #region Private helpers
        private void NotifyPropertyChanged(string property)
        {
            var eventArgs = new LogWriterPropertyChangedEventArgs<Originator>(this, property);
            this.PropertyChanged.Raise(this, eventArgs);
            this._handler?.Invoke(this, eventArgs);
        }
        #endregion

        #region Part of ILogWriter interfaces.
        string ILogWriter.Name => this.Name;

        bool ILogWriter.IsEnabled(Severity severity)
        {
            return this._map.GetState(severity) && this._writer.IsEnabled(severity);
        }

        void ILogWriter.Write(Severity severity, string message)
        {
            // The wrapped writer is checked too, so the prefixed string is not built for a
            // severity it would discard.
            if (this._map.GetState(severity) && this._writer.IsEnabled(severity))
            {
                // One space separates prefix and message. For example, prefix "Net" and message
                // "up" give "Net up".
                this._writer.Write(severity, ((string) this._prefix) + " " + message);
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => this._handler += value;
            remove => this._handler -= value;
        }
        #endregion

        LogWriterContract ISerializable<LogWriterContract>.GetSerializationContract()
        {
            return LogWriterContract.Create(this);
        }

        void ISerializable<LogWriterContract>.Apply(LogWriterContract contract)
        {
            this.Apply(contract);
        }

        /// <summary>
        /// Disposes object instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
