/*
 * Reads a scope element's selection state from express nodes. Scalar ids arrive as attributes and
 * a list of target ids arrives as a container. SelectedTargets merges the single and multiple
 * selections into one sequence, and unknown node ids go to the PanelElement handlers.
 */
using vsmPanel.Transport;

namespace vsmPanel.Dom;

public class PanelScope : PanelElement
{
	protected internal PanelScope(DomObjectFactory factory, Panel panel) : base(factory, panel) { }

	private int _number;
	public int Number { get => _number; private set => SetProperty(ref _number, value); }

	private ulong _selectedTarget;
	public ulong SelectedTarget { get => _selectedTarget; private set => SetProperty(ref _selectedTarget, value); }

	private ulong _selectedSource;
	public ulong SelectedSource { get => _selectedSource; private set => SetProperty(ref _selectedSource, value); }

	private ulong _selectedComponent;
	public ulong SelectedComponent { get => _selectedComponent; private set => SetProperty(ref _selectedComponent, value); }

	private ulong _connectedSource;
	public ulong ConnectedSource { get => _connectedSource; private set => SetProperty(ref _connectedSource, value); }

	private IList<ulong>? _multiSelectedTargets;
	public IList<ulong>? MultiSelectedTargets { get => _multiSelectedTargets; private set => SetProperty(ref _multiSelectedTargets, value); }

	/// <summary>
	/// Lazily yields SelectedTarget first when it is non-zero, then the list entries that differ
	/// from it. For example, SelectedTarget 5 with list [3,5,7] yields 5, 3, 7, and with
	/// SelectedTarget 0 any 0 in the list is skipped. Other duplicates in the list are kept, and
	/// each enumeration reads the current state.
	/// </summary>
	public IEnumerable<ulong> SelectedTargets
	{
		get
		{
			var selectedTarget = SelectedTarget;

			if (selectedTarget != default)
				yield return selectedTarget;

			if (MultiSelectedTargets is { } multiSelectedTargets)
				foreach (var id in multiSelectedTargets)
					if (id != selectedTarget)
						yield return id;
		}
	}

	protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
	{
		switch (node.Id)
		{
			case EExpress.PanelScopeSelection:
				// accepted without reading its content
				break;

			// Replaces the whole list each time this container is read rather than appending to
			// it.
			case EExpress.PanelScopeTargetIDs:
				MultiSelectedTargets = ReadSelectedTargets(node);
				break;

			default:
				return base.ReadExpressContainer(node, context);
		}
		return true;
	}

	protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
	{
		switch (node.Id)
		{
			case EExpress.SPINScopeNumber:
				Number = node.GetValue<int>();
				break;

			case EExpress.SPINTargetID:
				SelectedTarget = node.GetValue<ulong>();
				break;

			case EExpress.SPINSourceID:
				SelectedSource = node.GetValue<ulong>();
				break;

			case EExpress.SPINComponentID:
				SelectedComponent = node.GetValue<ulong>();
				break;

			case EExpress.SPINConnectedSourceID:
				ConnectedSource = node.GetValue<ulong>();
				break;

			default:
				return base.ReadExpressAttribute(node, context);
		}
		return true;
	}

	/// <summary>
	/// Keeps only child nodes with the target id, in their order; other children are ignored, and
	/// when none match the result is an empty array.
	/// </summary>
	private ulong[] ReadSelectedTargets(ExpressNode node)
	{
		return node
			.Where(childNode => childNode.Id == EExpress.SPINTargetID)
			.Select(childNode => childNode.GetValue<ulong>())
			.ToArray();
	}
}
