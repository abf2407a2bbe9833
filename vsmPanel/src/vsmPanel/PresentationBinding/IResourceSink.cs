/*
 * Receives a resource by numeric identifier together with its raw data stream.
 */
using System.IO;

namespace vsmPanel.PresentationBinding
{
    public interface IResourceSink
    {
        void ConsumeResource(int resourceId, Stream rawDataStream);
    }
}
