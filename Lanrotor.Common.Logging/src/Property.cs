using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// A named setting of a log writer. Setting a different value reports the property's name to
    /// the owner's change callback.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public sealed class Property<T>
    {
        private readonly Action<string> _changed;
        private T _value;

        /// <summary>
        /// Creates a property.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="value">Initial value; setting it here reports no change.</param>
        /// <param name="changed">Called with the name after each change of the value.</param>
        public Property(string name, T value, Action<string> changed)
        {
            this.Name = name;
            this._value = value;
            this._changed = changed;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value
        {
            get => this._value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(this._value, value))
                {
                    this._value = value;
                    this._changed?.Invoke(this.Name);
                }
            }
        }

        public static explicit operator T(Property<T> property) => property.Value;
    }
}
