using CommunityToolkit.Mvvm.ComponentModel;

namespace vsmPanel.Presentation.ViewModels
{
	/// <summary>
	/// The data context of the main window. The window's bindings name their sources themselves
	/// (UserSettings, UiState), so it carries no data of its own.
	/// </summary>
	public sealed class MainWindowViewModel : ObservableObject
	{
	}
}
