/*
 * Contract with a single parameterless RaiseRefresh method that returns nothing.
 */
namespace vsmPanel.Data;

public interface IRefreshable
{
    void RaiseRefresh();
}
