/*
 * Defines two kinds of list cell value, a string and a long image identifier, each dispatched
 * through a visitor. Each subclass's Accept calls the Visit overload for its own type, passes the
 * caller's state through, and returns whatever the visitor returns. The subclass constructors are
 * internal, so only this assembly creates these values.
 */
using System;

namespace vsmPanel.Dom;

public abstract class GenericListCellValue
{
    public sealed class String : GenericListCellValue
    {
        internal String(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override TResult Accept<TState, TResult>(IGenericListCellValueVisitor<TState, TResult> visitor, TState state) => visitor.Visit(this, state);
    }

    public sealed class ImageId : GenericListCellValue
    {
        internal ImageId(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override TResult Accept<TState, TResult>(IGenericListCellValueVisitor<TState, TResult> visitor, TState state) => visitor.Visit(this, state);
    }

    public abstract TResult Accept<TState, TResult>(IGenericListCellValueVisitor<TState, TResult> visitor, TState state);
}
