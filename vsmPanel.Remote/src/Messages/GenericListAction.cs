/*
 * Kinds of input a generic list can report: two click types or a value.
 */
namespace vsmPanel.Remote.Messages
{
    public enum GenericListAction
    {
        LeftClick,
        RightClick,
        Value
    }
}
