using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging.Serialization;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Represents abstract collector of log sink. The collector is unsafe under multithreading
    /// </summary>
    public abstract class Collector : ISerializableLogWriter
    {
        #region Fields
        /// <summary>
        /// Custom properties for writer ;
        /// </summary>
        private readonly Dictionary<string, Property<Types.Variant>> _properties;

        /// <summary>
        /// Name of logger
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Log level
        /// </summary>
        private readonly SeverityMap _map;

        /// <summary>
        /// Is handling property changed event
        /// </summary>
        private bool _isHandlingPropertyChange;

        /// <summary>
        /// PropertyChanged event storage
        /// </summary>
        private PropertyChangedEventHandler _handler;
        #endregion

        #region Methods

        /// <summary>
        /// Create instance of the class <see cref="Collector"/> type.
        /// </summary>
        /// <param name="name">Name of writer.</param>
        /// <param name="map">Severity map to apply initially.</param>
        /// <param name="properties">Initial list of properties.</param>
        protected Collector(
            string name,
            IReadOnlySeverityMap map,
            params IEnumerable<Tuple<string, Types.Variant>> properties)
        {
            // name, map and properties must not be null, and name must pass IsVisible; no field is
            // assigned until all four checks pass.
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(map, nameof(map));
            Contract.ArgumentNotNull(properties, nameof(properties));
            Contract.Argument(name.IsVisible(), nameof(name));

            _name = name;
            // The map is copied from the caller's state, so later changes to the argument never
            // reach this writer and Enable never touches the caller's map.
            _map = new SeverityMap(map.State);
            // ToDictionary throws on a duplicate property name, so every name in the initial list
            // must be unique. Each property reports its changes back through
            // OnCustomPropertyChanged.
            _properties = properties.ToDictionary(
                tuple => tuple.Item1,
                tuple => new Property<Types.Variant>(
                    tuple.Item1,
                    tuple.Item2,
                    property => this.OnCustomPropertyChanged(property)));
        }

        #region ISerializableLogWriter...
        /// <summary>
        /// Gets severity map.
        /// </summary>
        public IReadOnlySeverityMap SeverityMap => this._map;

        /// <summary>
        /// Gets the name of writer.
        /// </summary>
        public string Name => this._name;

        /// <summary>
        /// Returns all properties.
        /// </summary>
        public IEnumerable<Property<Types.Variant>> Properties => this._properties.Values;

        /// <summary>
        /// Gets writer properties by name.
        /// </summary>
        /// <param name="name">Name of property to get.</param>
        /// <returns>
        /// Property value.
        /// </returns>
        public Property<Types.Variant> this[string name] => this._properties[name];

        /// <summary>
        /// Try get custom property by name.
        /// </summary>
        /// <param name="name">Name of property.</param>
        /// <param name="property">Found property item.</param>
        /// <returns>
        /// <c>true</c> if property has found; otherwise <c>false</c>
        /// </returns>
        public bool TryGetProperty(string name, out Property<Types.Variant> property)
        {
            // An unknown name returns false with a null property, unlike the indexer, which throws
            // for a missing key.
            return this._properties.TryGetValue(name, out property);
        }

        /// <summary>
        /// Enable or disable severity.
        /// </summary>
        /// <param name="severity">Severity to change.</param>
        /// <param name="enable">Enable or disable.</param>
        public void Enable(Severity severity, bool enable)
        {
            // The event is raised only when the bit actually changes, so setting a severity to its
            // current state is silent.
            if (this._map.GetState(severity) != enable)
            {
                this._map.SetState(severity, enable);
                this.NotifyPropertyChanged(nameof(this.SeverityMap));
            }
        }

        /// <summary>
        /// Enable or disable severity by full map state.
        /// </summary>
        /// <param name="map">Map severities state.</param>
        public void Enable(IReadOnlySeverityMap map)
        {
            Contract.ArgumentNotNull(map, nameof(map));
            // The whole mask is compared first; an identical map raises no notification.
            if (this._map.State != map.State)
            {
                this._map.SetState(map.State);
                this.NotifyPropertyChanged(nameof(this.SeverityMap));
            }
        }

        /// <summary>
        /// Write message to log with specified severity.
        /// </summary>
        /// <param name="severity">Severity to write.</param>
        /// <param name="message">Message to write.</param>
        public void Write(Severity severity, string message)
        {
            Contract.ArgumentNotNull(message, nameof(message));

            // Disabled severities are dropped before the message is touched, so WriteToTarget only
            // ever sees enabled severities.
            if (this._map.GetState(severity))
            {
                // Every message reaching WriteToTarget ends in Environment.NewLine. For example,
                // "abc" becomes "abc" plus the newline, and text that already ends with it is left
                // as is.
                if (!message.EndsWith(Environment.NewLine))
                {
                    message += Environment.NewLine;
                }

                this.WriteToTarget(severity, message);
            }
        }

        /// <summary>
        /// Apply contract to the writer.
        /// </summary>
        /// <param name="contract">Contract to apply.</param>
        public void Apply(LogWriterContract contract)
        {
            Contract.ArgumentNotNull(contract, nameof(contract));

            // A missing mask leaves the current severities unchanged. A present mask replaces all
            // of them, and bits outside the known severities are dropped by SeverityMap.
            if (contract.SeverityMask.HasValue)
            {
                this.Enable(new SeverityMap(contract.SeverityMask.Value));
            }

            // Only properties this writer already has are updated. Unknown names in the contract
            // are skipped silently, and no property is ever added.
            if (contract.Properties != null)
            {
                Property<Types.Variant> property = null;

                foreach (var propertyContract in contract.Properties)
                {
                    if (this.TryGetProperty(propertyContract.Name, out property))
                    {
                        property.Value = propertyContract.Value.ToVariant();
                    }
                }
            }
        }
        #endregion

        #region Protected helpers
        /// <summary>
        /// Performs custom property change processing.
        /// </summary>
        /// <param name="property">Property has changed.</param>
        protected virtual void OnCustomPropertyChanged(Property<Types.Variant> property)
        {
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// The flag stops a re-entrant change, made from inside the virtual handler, from calling
        /// the handler again. The outer call still raises the notification once.
        /// </summary>
        private void OnCustomPropertyChanged(string property)
        {
            if (this._isHandlingPropertyChange)
            {
                return;
            }

            if (this._properties.TryGetValue(property, out Property<Types.Variant> propertyItem))
            {
                // The flag is reset after the handler returns, so an exception from an override
                // would leave it set and mute the handler for every later change.
                this._isHandlingPropertyChange = true;
                this.OnCustomPropertyChanged(propertyItem);
                this._isHandlingPropertyChange = false;
            }

            // Listeners are notified even when the name is not in the dictionary.
            this.NotifyPropertyChanged(property);
        }

        /// <summary>
        /// Both the typed PropertyChanged event and the INotifyPropertyChanged subscribers receive
        /// the same arguments, typed event first.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            var eventArgs = new LogWriterPropertyChangedEventArgs<Collector>(this, property);
            this.PropertyChanged.Raise(this, eventArgs);
            this._handler?.Invoke(this, eventArgs);
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Notifies when one of properties has changed.
        /// </summary>
        public event EventHandler<LogWriterPropertyChangedEventArgs<Collector>> PropertyChanged;

        /// <summary>
        /// Abstract transport method for messages to log.
        /// </summary>
        /// <param name="severity">Severity to write with.</param>
        /// <param name="message">Message to write.</param>
        protected abstract void WriteToTarget(Severity severity, string message);
        #endregion

        #region Part of ILogWriter interfcaces.
        string ILogWriter.Name => this.Name;

        bool ILogWriter.IsEnabled(Severity severity)
        {
            return this._map.GetState(severity);
        }

        void ILogWriter.Write(Severity severity, string message)
        {
            this.Write(severity, message);
        }
        #endregion

        #region Part of INotifuPropertyChanged
        /// <summary>
        /// INotifyPropertyChanged subscribers are kept in a separate delegate from the public typed
        /// event.
        /// </summary>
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
    }
}
