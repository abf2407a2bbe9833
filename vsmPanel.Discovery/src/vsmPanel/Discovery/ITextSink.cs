/*
 * Receives log text, either plain or as a format string with arguments.
 */
namespace vsmPanel.Discovery
{
    public interface ITextSink
    {
        void Print(string text);
        void Print(string format, params object[] args);
    }
}
