using System;
using System.Collections.Generic;

namespace vsmPanel.Lib;

/// <summary>
/// Optional value: None marks the absence of a value, and a Unit holding null still has HasValue
/// true.
/// </summary>
public class Unit<T>
{
    /// <summary>
    /// Gets the unit with no value
    /// </summary>
    public static readonly Unit<T> None = new Unit<T>();

    /// <summary>
    /// Constructs a unit with the specified value
    /// </summary>
    /// <param name="value">Value to constrcut unit from</param>
    public Unit(T value)
    {
        Value = value;
        HasValue = true;
    }


    /// <summary>
    /// Construct an empty unit
    /// </summary>
    private Unit() => HasValue = false;
        

    /// <summary>
    /// Gets the value of the value
    /// </summary>
    public T Value { get; private set; }


    /// <summary>
    ///  Gets a value indicating whether the unit has a value
    /// </summary>
    public bool HasValue { get; private set; }


    /// <summary>
    /// Invokes the specified action if the Unit contains a value
    /// </summary>
    /// <param name="action">Action to perform if unit has value</param>
    public void IfSome(Action<T> action)
    {
        if (HasValue)
        {
            // The action is skipped silently when the Unit is empty.
            action(Value);
        }
    }


    /// <summary>
    /// Returns the value if the unit has a value, otherwise returns the 
    /// provided default value.
    /// </summary>
    /// <param name="defaultValue">Value to return if the unit has no values</param>
    /// <returns>
    /// The value if the unit has a value, otherwise the provided default value.
    /// </returns>
    public T IfNone(T defaultValue)
    {
        if (HasValue)
        {
            return Value;
        }
        else
        {
            return defaultValue;
        }
    }


    /// <summary>
    /// Returns a formatted string for debugging purposes
    /// </summary>
    public override string ToString()
    {
        if (HasValue)
        {
            // A contained null value throws here.
            return "Unit of " + Value.ToString();
        }
        else
        {
            return "None";
        }
    }


    /// <summary>
    /// Determines wheter the object is of the same type and has the same value
    /// </summary>
    /// <param name="obj">The object to compare to</param>
    /// <returns>True if objects are equal, false otherwise</returns>
    public override bool Equals(object obj)
    {
        Unit<T> unit = obj as Unit<T>;

        if (unit != null)
        {
            if (HasValue && unit.HasValue)
            {
                // The static object.Equals handles null values on either side.
                return Equals(Value, unit.Value);
            }
            else
            {
                // Two empty Units are equal; an empty Unit never equals a filled one.
                return HasValue == unit.HasValue;
            }
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Returns a hash code for this unit
    /// </summary>
    /// <returns>The hash of the value of reference type only contains a value</returns>
    public override int GetHashCode()
    {
        if (HasValue)
        {
            // A contained null value throws here.
            return Value.GetHashCode();
        }
        else
        {
            return 0;
        }
    }
}


public static class Unit
{
    /// <summary>
    /// Returns a unit with the provided value
    /// </summary>
    /// <typeparam name="T">The parameterized type of the unit</typeparam>
    /// <param name="value">Non-null value to win</param>
    /// <returns>A unit containing the value</returns>
    public static Unit<T> ToUnit<T>(this T value) => new Unit<T>(value);
        

    /// <summary>
    /// Returns a unit with the provided value unless the value is equal to the
    /// provided NoneValue. If the value if equal to NoneValue, then an empty unit is returned
    /// </summary>
    /// <typeparam name="T">The parameterized type of the unit</typeparam>
    /// <param name="value">Non-null value to win</param>
    /// <returns>A unit containing the value</returns>
    public static Unit<T> ToUnitUnless<T>(this T value, T noneValue)
    {
        // Uses object.Equals, so value types are boxed and null equals null.
        if(Equals(value, noneValue))
        {
            return Unit<T>.None;
        }
        else
        {
            return value.ToUnit();
        }
    }


    /// <summary>
    /// Attempts to convert the provided value to the specified type. If the 
    /// value cannot be converted to the specified type, then 
    /// Unit.None is returned
    /// </summary>
    /// <typeparam name="TTarget">The type to convert the value to</typeparam>
    /// <param name="value">The value to convert to the target type</param>
    /// <returns>Unit.None, or the converted value</returns>
    public static Unit<TTarget> As<TTarget>(this object value)
    {
        // Null is never an instance of TTarget, so null input always gives None.
        if (!(value is TTarget))
        {
            return Unit<TTarget>.None;
        }
        else
        {
            return ((TTarget)value).ToUnit();
        }
    }


    /// <summary>
    /// Gets the value from the dictionary and returns Unit.None if no value could be retrieved
    /// </summary>
    /// <typeparam name="TKey">Dictionary key type</typeparam>
    /// <typeparam name="TValue">Dictionary value type</typeparam>
    /// <param name="dict">Dictionary to retrieve the value from</param>
    /// <param name="key">Key used to retrieve the value from the dictionary</param>
    /// <returns>The value identified by the key or Unit.None</returns>
    public static Unit<TValue> TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
    {
        TValue value;
        if (dict.TryGetValue(key, out value))
        {
            // A key that is present but stored with a null value still gives a filled Unit.
            return value.ToUnit();
        }
        else
        {
            return Unit<TValue>.None;
        }
    }


    /// <summary>
    /// Projects the value contained in the Unit (if it has a value) into a new Unit after invoking
    /// the provided selector function on the value
    /// </summary>
    /// <typeparam name="T">Type of the current value</typeparam>
    /// <typeparam name="TResult">Type of the resulting value</typeparam>
    /// <param name="unit">Unit containing a value</param>
    /// <param name="selector">Function to apply to the value if it is contained in the Unit</param>
    /// <returns>A new Unit containing the resulting value, or Unit.None</returns>
    public static Unit<TResult> Select<T, TResult>(this Unit<T> unit, Func<T, TResult> selector)
    {
        if (!unit.HasValue)
        {
            return Unit<TResult>.None;
        }
        else
        {
            // A selector that returns null gives a filled Unit holding null, not None.
            return selector(unit.Value).ToUnit();
        }
    }


    /// <summary>
    /// Projects the value contained in the Unit (if it has a value) into a new Unit after invoke
    /// the provided select functions on the value
    /// </summary>
    /// <typeparam name="T">Type of the current value</typeparam>
    /// <typeparam name="U">Type of the resulting value</typeparam>
    /// <typeparam name="TResult">Type of the terminal value</typeparam>
    /// <param name="unit">Unit containing a value</param>
    /// <param name="k">Function to invoke on the original value, returning a new Unit</param>
    /// <param name="s">Function combining the original and the intermediate value</param>
    /// <returns>A new Unit containing the terminal value, or Unit.None</returns>
    public static Unit<TResult> SelectMany<T, U, TResult>(this Unit<T> unit, Func<T, Unit<U>> k, Func<T, U, TResult> s)
    {
        if (!unit.HasValue)
        {
            return Unit<TResult>.None;
        }
        else
        {
            // k's result is checked first, so an empty intermediate Unit gives None.
            Unit<U> inner = k(unit.Value);
            if (!inner.HasValue)
            {
                return Unit<TResult>.None;
            }
            return s(unit.Value, inner.Value).ToUnit();
        }
    }


    /// <summary>
    /// Filters the unit based on its value
    /// </summary>
    /// <typeparam name="T">Type of the current value</typeparam>
    /// <param name="unit">Unit containing a value</param>
    /// <param name="predicate">Functor to invoke on the value to determine if selection should occur</param>
    /// <returns>
    /// If this instance of Unit contains a value and the predicate yields true
    /// then this instance of Unit is returned. For all other conditions, 
    /// Unit.None is returned
    /// </returns>
    public static Unit<T> Where<T>(this Unit<T> unit, Func<T, bool> predicate)
    {
        // The predicate runs only when the Unit holds a value.
        if (!unit.HasValue || !predicate(unit.Value))
        {
            return Unit<T>.None;
        }
        else
        {
            return unit;
        }
    }
}
