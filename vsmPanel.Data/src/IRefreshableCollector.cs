/*
 * Contract for receiving IRefreshable instances one at a time through AddRefreshable.
 */
namespace vsmPanel.Data;

public interface IRefreshableCollector
{
    void AddRefreshable(IRefreshable refreshable);
}
