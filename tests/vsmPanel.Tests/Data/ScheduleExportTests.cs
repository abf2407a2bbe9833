/*
 * Reads two scheduling channels and one daily event into a Schedule, takes the event's occurrences
 * after ScheduleTests.Begin and exports them to CSV and Excel files in a temporary folder. The
 * expected cells are rebuilt from the same nodes, so the times are compared by their ToString text
 * in the current culture. Dispose deletes the folder and everything the tests wrote to it.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using vsmPanel;
using vsmPanel.Data;
using vsmPanel.Data.Export;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Data;

public sealed class ScheduleExportTests : IDisposable
{
    /// <summary>
    /// xUnit builds a fresh instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("vsmPanel-export-").FullName;
    readonly List<ScheduledEvent.Node> _nodes;
    // Nodes hold their event weakly; the schedule keeps it alive.
    readonly Schedule _schedule = new();

    public ScheduleExportTests()
    {
        static byte[] Annotation(uint index, string text) => Indexed(EExpress.eeExpress_Entry, index, Str(EExpress.eeExpress_Text, text));
        var schedule = _schedule;
        // Daily with Repeats 2, from which the CSV test expects exactly two nodes.
        var daily = new[] { Int(EExpress.oid_DatabaseView_ScheduledOccurrence_RepeatMode, (int)RepeatMode.Daily), UInt(EExpress.oid_DatabaseView_ScheduledOccurrence_Repeats, 2) };
        // The event's name holds quotes and its comment a newline, both of which the CSV writer
        // must quote. Studio 1 permits annotation 1 titled Camera, which becomes the header of the
        // last column.
        schedule.ReadExpress(Tree(
            ScheduleTests.ChannelRecord(0xC1, "Studio 1", List(EExpress.uint32_DatabaseView_SchedulingChannel_PermittedAnnotations, Annotation(1, "Camera"))),
            ScheduleTests.ChannelRecord(0xC2, "Studio 2", List(EExpress.uint32_DatabaseView_SchedulingChannel_PermittedAnnotations)),
            ScheduleTests.EventRecord(0xE1, "Talk \"live\"", TimeSpan.FromMinutes(5), daily, new ulong[] { 0xC1, 0xC2 },
                Str(EExpress.evt_system_nick, "SYS"), Str(EExpress.evt_short_name, "Talk"), Str(EExpress.evt_comment, "line 1\nline 2"),
                Str(EExpress.automation_identifier, "A-7"), Str(EExpress.shared_series_identifier, "S-1"),
                List(EExpress.Annotations, Annotation(1, "Cam 3")))), new Collector());
        _nodes = schedule.Events[0xE1].OccurrencesAfter(ScheduleTests.Begin).ToList();
    }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Expected cell texts in column order: the Postroll cell and the column before the annotation
    /// are empty, and Cam 3 fills the annotation column.
    /// </summary>
    string[] Values(ScheduledEvent.Node node) => new[]
    {
        "SYS", "Studio 1, Studio 2", node.PrerollBegin.ToString(), node.Begin.ToString(), node.End.ToString(), "",
        "Talk \"live\"", "Talk", "line 1\nline 2", "A-7", "S-1", "", "Cam 3",
    };

    [Fact]
    public void Csv_export_has_a_header_and_one_escaped_line_per_node()
    {
        var file = Path.Combine(_folder, "schedule.csv");

        ScheduledEventExporter.ExportToCsv(_nodes, file, ",");

        // Fields holding the delimiter, a quote or a newline are wrapped in quotes with inner
        // quotes doubled, and the file ends with a newline after the last line.
        var expected = string.Join(Environment.NewLine, new[]
        {
            "SystemNick,Channel,Preroll,Begin,End,Postroll,Name,ShortName,Comment,AutomationIdentifier,SeriesIdentifier,,Camera",
        }.Concat(_nodes.Select(n =>
            $"SYS,\"Studio 1, Studio 2\",{Csv(n.PrerollBegin)},{Csv(n.Begin)},{Csv(n.End)},,\"Talk \"\"live\"\"\",Talk,\"line 1\nline 2\",A-7,S-1,,Cam 3"))) + Environment.NewLine;
        Assert.Equal(2, _nodes.Count);
        Assert.Equal(expected, File.ReadAllText(file));
    }

    [Fact]
    public void Csv_export_writes_text_fields_the_server_left_out_as_empty_cells()
    {
        var schedule = new Schedule();
        // The event carries none of the optional text attributes, and its channel permits no
        // annotations.
        schedule.ReadExpress(Tree(
            ScheduleTests.ChannelRecord(0xC1, "Studio 1", List(EExpress.uint32_DatabaseView_SchedulingChannel_PermittedAnnotations)),
            ScheduleTests.EventRecord(0xE2, "Bare", TimeSpan.Zero, new byte[0][], new ulong[] { 0xC1 })), new Collector());
        var file = Path.Combine(_folder, "bare.csv");

        ScheduledEventExporter.ExportToCsv(schedule.Events[0xE2].OccurrencesAfter(ScheduleTests.Begin).Take(1), file, ",");

        // The omitted fields come out as empty cells around the name instead of being dropped.
        Assert.EndsWith(",,Bare,,,,", File.ReadAllLines(file)[1]);
    }

    [Fact]
    public void Csv_export_heads_an_annotation_index_two_channels_title_differently_with_the_first_title()
    {
        // Both channels title annotation index 1, with different texts.
        static byte[] Channel(ulong rsn, string title) => ScheduleTests.ChannelRecord(rsn, "Studio", List(EExpress.uint32_DatabaseView_SchedulingChannel_PermittedAnnotations,
            Indexed(EExpress.eeExpress_Entry, 1, Str(EExpress.eeExpress_Text, title))));
        var schedule = new Schedule();
        schedule.ReadExpress(Tree(Channel(0xC1, "Camera"), Channel(0xC2, "Lens"),
            ScheduleTests.EventRecord(0xE2, "Bare", TimeSpan.Zero, new byte[0][], new ulong[] { 0xC1, 0xC2 })), new Collector());
        var file = Path.Combine(_folder, "titles.csv");

        ScheduledEventExporter.ExportToCsv(schedule.Events[0xE2].OccurrencesAfter(ScheduleTests.Begin).Take(1), file, ",");

        // The header takes the title of the channel read first.
        Assert.EndsWith(",SeriesIdentifier,,Camera", File.ReadAllLines(file)[0]);
    }

    // A time holding the delimiter (as some cultures write it) is quoted like any other value.
    static string Csv(DateTime time) => time.ToString() is var s && s.Contains(',') ? $"\"{s}\"" : s;

    [Fact]
    public void Excel_export_reads_back_with_the_same_cells()
    {
        var file = Path.Combine(_folder, "schedule.xlsx");

        ScheduledEventExporter.ExportToExcel(_nodes, file);

        using var document = SpreadsheetDocument.Open(file, false);
        var workbook = document.WorkbookPart;
        var sheet = Assert.Single(workbook.Workbook.Sheets.Elements<Sheet>());
        Assert.Equal("SchedulerExport", sheet.Name.Value);
        // Rows are read from the sheet the workbook names, found through its relationship id.
        var rows = ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet.GetFirstChild<SheetData>().Elements<Row>().ToList();
        // The sheet has one row per node and no header row.
        Assert.Equal(_nodes.Count, rows.Count);
        for (var i = 0; i < rows.Count; i++)
        {
            var cells = rows[i].Elements<Cell>().ToList();
            Assert.Equal(Values(_nodes[i]), cells.Select(c => c.CellValue.Text));
            // Each row's cells must sit in columns A to M of row i + 1, one for each expected
            // value.
            Assert.Equal(new[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M" }.Select(c => $"{c}{i + 1}"),
                cells.Select(c => c.CellReference.Value));
        }
    }
}
