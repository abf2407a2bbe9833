using System.IO;

namespace vsmPanel.Data.Export.Impl;

/// <summary>
/// Writes a header line followed by one line per node, joining values with the given delimiter;
/// each line ends with the writer's own line terminator.
/// </summary>
internal sealed class ScheduledEventCsvExporter : ScheduledEventExporterBase
{
    private readonly TextWriter _writer;
    private readonly string _delimiter;

    private const string _quote = "\"";
    private const string _escapedQuote = "\"\"";
    private const string _newLine = "\n";

    public ScheduledEventCsvExporter(IEnumerable<ScheduledEvent.Node> nodes, TextWriter writer, string delimiter)
        : base(nodes)
    {
        _writer = writer;
        _delimiter = delimiter;
    }

    internal override void Export()
    {
        WriteHeader();
        WriteContent();
    }

    private void WriteHeader()
    {
        // Collects annotations across all channels of all nodes, dropping those with equal index
        // and title, so each annotation slot gets one header column.
        var annotations = Nodes
            .SelectMany(n => n.Event.Channels.SelectMany(ch => ch.Annotations))
            .Distinct(new AnnotationComparer())
            .OrderBy(an => an.Index);

        // Header width is the highest annotation index plus one, so gaps get empty titles; e.g.
        // indices 0 and 3 give four columns with titles at 0 and 3 only.
        var maxIndex = annotations.Count() > 0
            ? annotations.Select(a => a.Index).Max() + 1
            : 0;
        var annotationTitles = new string[maxIndex];

        for (var index = 0; index < maxIndex; index++)
        {
            if (annotations.Any(a => a.Index == index))
            {
                // If two annotations share an index but differ in title, the first one is used.
                annotationTitles[index] = annotations.FirstOrDefault(a => a.Index == index).Title;
            }
            else
            {
                annotationTitles[index] = string.Empty;
            }
        }

        var headerValues = new string[]
        {
            "SystemNick",
            "Channel",
            "Preroll",
            "Begin",
            "End",
            "Postroll",
            "Name",
            "ShortName",
            "Comment",
            "AutomationIdentifier",
            "SeriesIdentifier",
        }.Concat(annotationTitles);

        _writer.WriteLine(string.Join(_delimiter, headerValues));
    }

    private void WriteContent()
    {
        if (Nodes.Any())
        {
            foreach (var node in Nodes)
                WriteNode(node);
        }
    }

    private void WriteNode(ScheduledEvent.Node node)
    {
        // Header titles are not escaped; only row values pass through EscapeValue.
        var values = GetValues(node).Select(value => EscapeValue(value ?? string.Empty));
        _writer.WriteLine(string.Join(_delimiter, values));
    }

    /// <summary>
    /// Processes a value so that any occurrence of the escape string inside it gets escaped. Also encloses the value
    /// in quotes if it contains a quote, the delimiter or a new line.
    /// </summary>
    private string EscapeValue(string value)
    {
        // Quotes are doubled before wrapping, and a value holding a quote is always enclosed.
        var hasQuote = value.Contains("\"");
        if (hasQuote)
            value = value.Replace("\"", _escapedQuote);

        // Only "\n" triggers quoting; a lone "\r" does not.
        if (hasQuote || value.Contains(_delimiter) || value.Contains(_newLine))
            value = "\"" + value + "\"";

        return value;
    }

    /// <summary>
    /// Compares two instances of <see cref="Annotation"/> using its index and title.
    /// </summary>
    private class AnnotationComparer : IEqualityComparer<Annotation>
    {
        public bool Equals(Annotation x, Annotation y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Index == y.Index && x.Title == y.Title;
        }

        public int GetHashCode(Annotation annotation)
        {
            if (annotation == null)
                return 0;
            var hashAnnotationTitle = annotation.Title == null ? 0 : annotation.Title.GetHashCode();
            var hashAnnotationIndex = annotation.Index.GetHashCode();
            // Consistent with Equals because both compare index and title.
            return hashAnnotationTitle ^ hashAnnotationIndex;
        }
    }
}
