namespace vsmPanel.Presentation.Controls
{
	/// <summary>
	/// Label category indexes a signal list asks a signal for (Signal.GetLabel). Index 0 is the
	/// signal identifier (its name), 1 the primary label that names the signal formally.
	/// </summary>
	public static class LabelKind
	{
		public const int Formal = 1;
	}
}
