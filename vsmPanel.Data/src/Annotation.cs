/*
 * Immutable pair of an index and a title, set once in the constructor.
 */
namespace vsmPanel.Data
{
    public sealed class Annotation
    {
        public int Index { get; }
        public string Title { get; }

        public Annotation(int index, string title)
        {
            Index = index;
            Title = title;
        }
    }
}
