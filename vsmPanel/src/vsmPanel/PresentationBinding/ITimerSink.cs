/*
 * Internal callback contract with a single parameterless OnTimer method.
 */
namespace vsmPanel.PresentationBinding
{
    interface ITimerSink
    {
        void OnTimer();
    }
}
