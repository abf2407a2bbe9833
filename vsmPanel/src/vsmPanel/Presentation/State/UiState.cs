/*
 * Holds application-wide UI state as dependency properties that bindings can watch: connection
 * state, active host name and address, local host name, whether the UI is enabled, and whether a
 * firmware update is running. A single instance is created on first use. It subscribes to
 * Core.Kernel events in its constructor and updates these properties from them. In design mode
 * nothing is subscribed and the defaults stay in place.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using vsmPanel.Dom;
using vsmPanel.Services;

namespace vsmPanel.Presentation.State;

public class UiState : DependencyObject
{
    public static readonly DependencyProperty ConnectivityProperty = DependencyProperty.Register("Connectivity", typeof(ConnectionState), typeof(UiState), new FrameworkPropertyMetadata(ConnectionState.Disconnected));
    public static readonly DependencyProperty ActiveHostNameProperty = DependencyProperty.Register("ActiveHostName", typeof(string), typeof(UiState), new FrameworkPropertyMetadata(string.Empty));
    public static readonly DependencyProperty ActiveHostAddressProperty = DependencyProperty.Register("ActiveHostAddress", typeof(IPAddress), typeof(UiState), new FrameworkPropertyMetadata(null));
    public static readonly DependencyProperty LocalHostNameProperty = DependencyProperty.Register("LocalHostName", typeof(string), typeof(UiState), new FrameworkPropertyMetadata(string.Empty));
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(UiState), new FrameworkPropertyMetadata(true));
    /// <summary>
    /// Defaults to true; outside design mode the constructor sets it to false, and in this class
    /// only the FirmwareUpdating event sets it to true again.
    /// </summary>
    public static readonly DependencyProperty UpdatingInProgressProperty = DependencyProperty.Register("UpdatingInProgress", typeof(bool), typeof(UiState), new FrameworkPropertyMetadata(true));
    /// <summary>
    /// Created on the first read of Instance.
    /// </summary>
    private static UiState _instance;

    private UiState()
    {
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            Core.Kernel instance = Core.Kernel.Instance;
            instance.ConnectionEstablished += kernel_ConnectionChanged;
            instance.ConnectionLost += kernel_ConnectionChanged;
            instance.PeripheralsStateChanged += kernel_PeripheralsStateChanged;
            instance.FirmwareUpdating += kernel_FirmwareUpdating;
            // The current connection is read once up front, so the state is correct even if the
            // kernel connected before these subscriptions.
            UpdateConnectionState();
            // This comes after subscribing, so an update announced from now on sets the flag to
            // true again.
            UpdatingInProgress = false;
        }
    }

    public static UiState Instance
    {
        get
        {
            return _instance ?? (_instance = new UiState());
        }
    }

    public ConnectionState Connectivity
    {
        get
        {
            return (ConnectionState)GetValue(ConnectivityProperty);
        }
        private set
        {
            SetValue(ConnectivityProperty, value);
        }
    }

    public string ActiveHostName
    {
        get
        {
            return (string)GetValue(ActiveHostNameProperty);
        }
        private set
        {
            SetValue(ActiveHostNameProperty, value);
        }
    }

    public IPAddress ActiveHostAddress
    {
        get
        {
            return (IPAddress)GetValue(ActiveHostAddressProperty);
        }
        private set
        {
            SetValue(ActiveHostAddressProperty, value);
        }
    }

    public string LocalHostName
    {
        get
        {
            return (string)GetValue(LocalHostNameProperty);
        }
        set
        {
            SetValue(LocalHostNameProperty, value);
        }
    }

    public bool IsEnabled
    {
        get
        {
            return (bool)GetValue(IsEnabledProperty);
        }
        set
        {
            SetValue(IsEnabledProperty, value);
        }
    }

    public bool UpdatingInProgress
    {
        get
        {
            return (bool)GetValue(UpdatingInProgressProperty);
        }
        set
        {
            SetValue(UpdatingInProgressProperty, value);
        }
    }

    /// <summary>
    /// Both the connection-established and connection-lost events land here; the handler re-reads
    /// the kernel's state instead of relying on which event fired.
    /// </summary>
    private void kernel_ConnectionChanged(object sender, EventArgs e)
    {
        UpdateConnectionState();
    }

    private void UpdateConnectionState()
    {
        Core.Kernel instance = Core.Kernel.Instance;
        // Connectivity follows HasConnection and is either Connected or Disconnected.
        Connectivity = instance.HasConnection ? ConnectionState.Connected : ConnectionState.Disconnected;
        ActiveHostName = instance.Connector.ActiveHostName;
        // The local host name is queried again through Dns on each connection change.
        LocalHostName = Dns.GetHostName();
        ActiveHostAddress = instance.Connector.ActiveHostAddress;
    }

    private void kernel_PeripheralsStateChanged(object sender, PeripheralsDriver.StateChangedArgs e)
    {
        // The UI is enabled only in the CoreReady state; any other peripherals state disables it.
        IsEnabled = e.State == PeripheralsState.CoreReady;
    }

    private void kernel_FirmwareUpdating(object sender, EventArgs e)
    {
        // Nothing in this class sets the flag back to false after an update starts.
        UpdatingInProgress = true;
    }
}
