/*
 * Hosts a MatrixViewEx Windows Forms control inside WPF through EmbeddedControlWrapper and exposes
 * its settings as dependency properties. ViewRsn selects a view from Kernel.Instance.Views.
 * IsReadOnly, ConfirmationMode and TargetLockMode are copied into the child's matching members
 * each time they change. EnsureChildExists builds a new child when none exists or the old one is
 * disposed, and seeds it from the current property values. When view entries are updated, the
 * child's Matrix is fetched again for the current ViewRsn.
 */
using System;
using System.Windows;

using vsmPanel.Data;
using vsmPanel.Core;

namespace vsmPanel.Presentation.WindowsForms;

public class MatrixViewExWrapper: EmbeddedControlWrapper
{
    /// <summary>
    /// Registered without metadata or a callback, so changing Rsn only stores the value and has no
    /// effect on the child.
    /// </summary>
    public static readonly System.Windows.DependencyProperty RsnProperty=System.Windows.DependencyProperty.Register("Rsn", typeof(ulong), typeof(MatrixViewExWrapper));
    /// <summary>
    /// WPF runs the callback only when the effective value changes, so leaving the default 0
    /// triggers no lookup; EnsureChildExists reads the initial value instead.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ViewRsnProperty=System.Windows.DependencyProperty.Register("ViewRsn", typeof(ulong), typeof(MatrixViewExWrapper), new FrameworkPropertyMetadata(default(ulong), new PropertyChangedCallback(ViewRsnPropertyChanged)));
    public static readonly System.Windows.DependencyProperty IsReadOnlyProperty=System.Windows.DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MatrixViewExWrapper), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsReadOnlyPropertyChanged)));


    public ulong Rsn
    {
        get
        {
            return (ulong)GetValue(RsnProperty);
        }
        set
        {
            SetValue(RsnProperty, value);
        }
    }


    public UInt64 ViewRsn
    {
        get
        {
            return (UInt64)GetValue(ViewRsnProperty);
        }
        set
        {
            SetValue(ViewRsnProperty, value);
        }
    }

    /// <summary>
    /// Looks up the new value as a key in Kernel.Instance.Views and assigns that view to the
    /// child's Matrix.
    /// </summary>
    private static void ViewRsnPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
    {
        ((MatrixViewExWrapper)obj).ChildMatrixViewEx.Matrix=Kernel.Instance.Views[ (ulong)e.NewValue ];
    }


    public Boolean IsReadOnly
    {
        get
        {
            return (Boolean)GetValue(IsReadOnlyProperty);
        }
        set
        {
            SetValue(IsReadOnlyProperty, value);
        }
    }
 
    /// <summary>
    /// The wrapper's IsReadOnly is stored on the child as InitialReadOnly.
    /// </summary>
    private static void IsReadOnlyPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
    {
        ((MatrixViewExWrapper)obj).ChildMatrixViewEx.InitialReadOnly=(bool)e.NewValue;
    }

    public static readonly System.Windows.DependencyProperty ConfirmationModeProperty = System.Windows.DependencyProperty.Register("ConfirmationMode", typeof(int), typeof(MatrixViewExWrapper), new FrameworkPropertyMetadata(default(int), new PropertyChangedCallback(ConfirmationModePropertyChanged)));

    public int ConfirmationMode
    {
        get
        {
            return (int)GetValue(ConfirmationModeProperty);
        }
        set
        {
            SetValue(ConfirmationModeProperty, value);
        }
    }

    private static void ConfirmationModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        ((MatrixViewExWrapper)obj).ChildMatrixViewEx.ConfirmationMode=(int)e.NewValue;
    }

    public static readonly System.Windows.DependencyProperty TargetLockModeProperty = System.Windows.DependencyProperty.Register("TargetLockMode", typeof(int), typeof(MatrixViewExWrapper), new FrameworkPropertyMetadata(default(int), new PropertyChangedCallback(TargetLockModePropertyChanged)));

    public int TargetLockMode
    {
        get
        {
            return (int)GetValue(TargetLockModeProperty);
        }
        set
        {
            SetValue(TargetLockModeProperty, value);
        }
    }

    private static void TargetLockModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        ((MatrixViewExWrapper)obj).ChildMatrixViewEx.TargetLockMode=(int)e.NewValue;
    }


    /// <summary>
    /// Keeps the current child unless it is absent, is not a MatrixViewEx, or has been disposed. A
    /// replacement receives this wrapper in its constructor and gets all four settings copied from
    /// the current property values.
    /// </summary>
    protected override void EnsureChildExists()
    {
        MatrixViewEx? matrixViewEx=(Child as MatrixViewEx);

        if (matrixViewEx==null || matrixViewEx.IsDisposed)
        {
            matrixViewEx=new(this)
            {
                Matrix=Kernel.Instance.Views[ViewRsn],
                InitialReadOnly=IsReadOnly,
                ConfirmationMode=ConfirmationMode,
                TargetLockMode=TargetLockMode,
            };
            Child=matrixViewEx;
        }
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
    }

    /// <summary>
    /// Reassigns the child's Matrix from the updated view collection using the current ViewRsn, and
    /// then runs the base handler.
    /// </summary>
    protected override void EntriesUpdated(object? sender, EntriesUpdateEventArgs<View> e)
    {
        ((Child as MatrixViewEx)!).Matrix=Kernel.Instance.Views[ViewRsn];

        base.EntriesUpdated(sender, e);
    }

    /// <summary>
    /// Used by the change callbacks. This is a direct cast, so unlike the as-cast in
    /// EnsureChildExists it throws if Child holds another control type.
    /// </summary>
    private MatrixViewEx ChildMatrixViewEx {
        get {
            return (MatrixViewEx)Child;
        }
    }
}
