using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace vsmPanel.Lib;

/// <summary>
/// CustomWindowAutomationPeer class.
///
/// The CustomWindowAutomationPeer type exposes a Window type to
/// automation. Note that it is not advised to use this class on it's own, as
/// it returns an empty list for GetChildrenCore. This is usefull for
/// testing purposes, where the child control is embedded inside a
/// CustomWindow, instead of being the object under test.
/// </summary>
public class CustomWindowAutomationPeer : FrameworkElementAutomationPeer
{
    /// <summary>
    /// Exposes any FrameworkElement to UI automation as a window with a fixed name and no children.
    /// </summary>
    public CustomWindowAutomationPeer(FrameworkElement
        owner)
        : base(owner) { }

    protected override string GetNameCore()
    {
        // The name is always this constant string, whatever the owner's title or content.
        return "CustomWindowAutomationPeer";
    }

    protected override AutomationControlType
        GetAutomationControlTypeCore()
    {
        return AutomationControlType.Window;
    }

    protected override List<AutomationPeer> GetChildrenCore()
    {
        // Always empty, so automation clients see no descendants through this peer.
        return new List<AutomationPeer>();
    }
}
