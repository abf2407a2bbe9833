using CommunityToolkit.Mvvm.ComponentModel;
using beldeVex.Lib.Drawing;
using beldeVex.Presentation.Controls.GenericList.ViewModel;

namespace beldeVex.Presentation.Controls.GenericList.Mock;

public partial class Mock : ObservableObject, IGenericListColoredItem
{
    /// <summary>
    /// The toolkit generates a Foreground property with change notification from this field.
    /// </summary>
    [ObservableProperty]
    private ColorArgb? _foreground;
    [ObservableProperty]
    private ColorArgb? _background;
}
