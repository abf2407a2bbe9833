/*
 * Fans each log write out to a fixed set of sink writers, optionally prepending a prefix, and lets
 * callers find sinks by name or enumerate them. The sinks are copied into a readonly array at
 * construction, while the enabled flag and prefix can change later. Each such change goes through
 * NotifyPropertyChanged, which raises the typed PropertyChanged event and then the
 * INotifyPropertyChanged handler. Apply reads only the enabled flag from a LogWriterContract, and
 * serialization is delegated to LogWriterContract.Create.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging.Serialization;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Writer to relay multiple loggers with.
    /// </summary>
    public sealed class Relay : ISerializableLogWriter, IEnumerable<ILogWriter>
    {
        #region Fields
        /// <summary>
        /// Snapshot taken with ToArray in the constructor, so later changes to the caller's
        /// enumeration do not change which writers receive messages.
        /// </summary>
        private readonly ILogWriter[] _sinks;
        /// <summary>
        /// Backing delegate for the explicit INotifyPropertyChanged event; it is invoked after the
        /// typed PropertyChanged event.
        /// </summary>
        private PropertyChangedEventHandler _handler;
        private bool _enabled;
        /// <summary>
        /// Not null: the constructor sets it to empty and the Prefix setter stores empty in place
        /// of null, which Write relies on when it calls IsVisible.
        /// </summary>
        private string _prefix;
        #endregion

        #region Methods
        /// <summary>
        /// Creates instance of the class <see cref="Relay"/> type.
        /// </summary>
        /// <param name="name">Name of relay.</param>
        /// <param name="sinks">Enumeration of available sinks.</param>
        /// <param name="enabled">Initial enabled state..</param>
        public Relay(string name, IEnumerable<ILogWriter> sinks, bool enabled = true)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(sinks, nameof(sinks));
            Contract.Argument(!string.IsNullOrEmpty(name), nameof(name));

            this.Name = name;
            this._sinks = sinks.ToArray();
            this._enabled = enabled;
            this._prefix = String.Empty;
        }
        #endregion

        #region ISerializableLogWriter...

        /// <summary>
        /// Notifies when one of properties has changed.
        /// </summary>
        public event EventHandler<LogWriterPropertyChangedEventArgs<Relay>> PropertyChanged;

        /// <summary>
        /// Gets the name of writer.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Is enabled or disable.
        /// </summary>
        public bool IsEnabled
        {
            get => this._enabled;
            set
            {
                if (this._enabled != value)
                {
                    this._enabled = value;
                    this.NotifyPropertyChanged(nameof(this.IsEnabled));
                }
            }
        }

        /// <summary>
        /// Message prefix
        /// </summary>
        public string Prefix
        {
            get => this._prefix;
            set
            {
                if (this._prefix != value)
                {
                    // Null becomes empty here so that Write can concatenate and test the prefix
                    // without a null check.
                    this._prefix = value ?? String.Empty;
                    this.NotifyPropertyChanged(NameOf<Relay>.Member(t => t.Prefix));
                }
            }
        }

        /// <summary>
        /// Write message to log with specified severity.
        /// </summary>
        /// <param name="severity">Severity to write.</param>
        /// <param name="message">Message to write.</param>
        public void Write(Severity severity, string message)
        {
            // The null check runs before the enabled test, so a null message throws even while the
            // relay is disabled.
            Contract.ArgumentNotNull(message, nameof(message));

            if (this.IsEnabled)
            {
                var sinks = this._sinks;

                if (sinks != null)
                {
                    int count = sinks.Length;
                    // The prefix is joined with no separator, so prefix "[net]" and message "up"
                    // give "[net]up"; it is added only when IsVisible accepts it.
                    if (this._prefix.IsVisible())
                    {
                        message = this._prefix + message;
                    }

                    // The 0, 1 and 2 cases skip the loop, but every case sends the same message to
                    // each sink in array order. Severity is not checked here, so each sink's own
                    // Write decides whether to drop it.
                    switch (count)
                    {
                        case 0:
                            return;
                        case 1:
                            sinks[0].Write(severity, message);
                            return;
                        case 2:
                            sinks[0].Write(severity, message);
                            sinks[1].Write(severity, message);
                            return;
                        default:
                            foreach (var sink in sinks)
                            {
                                sink.Write(severity, message);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Get sink writer by name.
        /// </summary>
        /// <param name="name">Name of the sink.</param>
        /// <returns>
        /// The writer.
        /// </returns>
        public T GetTargetWriterByName<T>(string name) where T : class, ILogWriter
        {
            Contract.ArgumentNotNull(name, nameof(name));

            var count = this._sinks.Length;
            for (var i = 0; i < count; i++)
            {
                var writer = this._sinks[i];
                // Stops at the first sink with an equal name; if that sink is not a T the result
                // is null, even if a later sink with the same name is a T.
                if (writer.Name == name)
                {
                    return writer as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Apply contract to the writer.
        /// </summary>
        /// <param name="contract">Contract to apply.</param>
        public void Apply(LogWriterContract contract)
        {
            Contract.ArgumentNotNull(contract, nameof(contract));
            // Only the enabled flag is taken from the contract; the IsEnabled setter raises a
            // change event only when the value actually differs.
            if (contract.IsEnabled.HasValue)
            {
                this.IsEnabled = contract.IsEnabled.Value;
            }
        }
        #endregion

        #region Private implementation
        private void NotifyPropertyChanged(string property)
        {
            var eventArgs = new LogWriterPropertyChangedEventArgs<Relay>(this, property);
            this.PropertyChanged.Raise(this, eventArgs);
            this._handler?.Invoke(this, eventArgs);
        }
        #endregion

        #region Part of ILogWriter interfaces.
        string ILogWriter.Name => this.Name;

        /// <summary>
        /// True only if the relay is on and at least one sink accepts the severity; with zero sinks
        /// Any yields false.
        /// </summary>
        bool ILogWriter.IsEnabled(Severity severity) => this._enabled && this._sinks.Any(sink => sink.IsEnabled(severity));

        void ILogWriter.Write(Severity severity, string message) => this.Write(severity, message);

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => this._handler += value;
            remove => this._handler -= value;
        }
        #endregion

        #region Part of IEnumerable interfaces.
        /// <summary>
        /// Both enumerators walk the internal sink array directly rather than a fresh copy.
        /// </summary>
        IEnumerator<ILogWriter> IEnumerable<ILogWriter>.GetEnumerator() => new ArrayEnumerator<ILogWriter>(this._sinks);

        IEnumerator IEnumerable.GetEnumerator() => new ArrayEnumerator<ILogWriter>(this._sinks);
        #endregion

        LogWriterContract ISerializable<LogWriterContract>.GetSerializationContract()
        {
            return LogWriterContract.Create(this);
        }

        void ISerializable<LogWriterContract>.Apply(LogWriterContract contract)
        {
            this.Apply(contract);
        }
    }
}
