using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace vsmPanel.Presentation;

/// <summary>
/// Sets the override cursor to that shown.
/// </summary>
/// <example>
/// <code>
/// public void SetCursor()
/// {
///    using (new OverrideCursor(Cursors.Wait))
///    {
///       // long run action
///    }
/// }
/// </code>
/// </example>
internal sealed class OverrideCursor : IDisposable
{
   #region Constructors

   /// <summary>
   /// Sets the override cursor to be the wait cursor.
   /// The currently set cursor is saved.
   /// </summary>
   public OverrideCursor()
    : this(Cursors.Wait)
   {
   }

   /// <summary>
   /// Sets the override cursor to the one given.
   /// The currently set cursor is saved.
   /// </summary>
   public OverrideCursor(Cursor cursor)
   {
      // store old cursor
      _oldCursor = Mouse.OverrideCursor;

      // set new cursor
      Mouse.OverrideCursor = cursor;
   }

   #endregion // Constructors

   #region Destructor

   /// <summary/>
   ~OverrideCursor()
   {
      // The finalizer uses the same flag, so the cursor is restored at most once.
      // The restore runs on the thread that created this instance.
      _dispatcher.BeginInvoke(new Action(Dispose));
   }

   #endregion // Destructor

   #region Methods

   ///<inheritdoc/>
   public void Dispose()
   {
      // restore old cursor
      if (!_isDisposed)
      {
         // Restores the cursor saved at construction, even if another cursor was set in between;
         // the flag makes a second Dispose a no-op.
         Mouse.OverrideCursor = _oldCursor;
         _isDisposed = true;
      }
   }

   #endregion // Methods

   #region Fields

   private Cursor	_oldCursor	= null;
   private bool	_isDisposed	= false;
   private readonly Dispatcher	_dispatcher	= Dispatcher.CurrentDispatcher;

   #endregion // Fields
}
