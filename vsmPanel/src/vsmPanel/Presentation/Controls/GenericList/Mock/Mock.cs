/*
 * Shared base for the mock list items, giving each an optional foreground and background color as
 * observable properties that raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList.Mock;

public partial class Mock : ObservableObject, IGenericListColoredItem
{
    [ObservableProperty]
    private ColorArgb? _foreground;
    [ObservableProperty]
    private ColorArgb? _background;
}
