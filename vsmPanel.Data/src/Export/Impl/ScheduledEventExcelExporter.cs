/*
 * Writes scheduled-event nodes into a new spreadsheet document as one worksheet named
 * SchedulerExport, one row per node. The constructor builds the workbook part, the worksheet part
 * and the sheet entry, and keeps that worksheet's SheetData. Export then appends rows to the kept
 * SheetData and saves the workbook. Each row's cells come from GetValues in the base class and are
 * stored as strings. Each cell's column letters are derived from its 1-based position in the row.
 */
using vsmPanel.Data.Export;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace vsmPanel.Data.Export.Impl;

internal sealed class ScheduledEventExcelExporter : ScheduledEventExporterBase
{
    private readonly Dictionary<int, string> _indexToStringMap;

    private readonly WorkbookPart _workbookPart;
    private readonly SheetData _sheetData;

    public ScheduledEventExcelExporter(IEnumerable<ScheduledEvent.Node> nodes, SpreadsheetDocument document)
        : base(nodes)
    {
        // Maps 0..25 to 'A'..'Z' (ASCII 65..90) so column numbers can be turned into letters.
        var capitalLetters = Enumerable.Range(65, 26);
        _indexToStringMap = capitalLetters
            .Select((ascii, index) => new KeyValuePair<int, string>(index, ((char)ascii).ToString()))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        _workbookPart = document.AddWorkbookPart();
        _workbookPart.Workbook = new Workbook();
        var worksheetPart = _workbookPart.AddNewPart<WorksheetPart>();
        worksheetPart.Worksheet = new Worksheet(new SheetData());
        _workbookPart.Workbook.AppendChild(new Sheets()).Append(new Sheet()
        {
            Id = _workbookPart.GetIdOfPart(worksheetPart),
            SheetId = 1,
            Name = "SchedulerExport"
        });

        _sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
    }

    internal override void Export()
    {
        var scheduleNodes = Nodes.ToArray();
        if (scheduleNodes.Length > 0)
        {
            var amount = (uint)scheduleNodes.Length;
            for (uint index = 0; index < amount; index++)
            {
                // Row indices are 1-based, so the first node lands in row 1 and no header row is
                // written.
                _sheetData.Append(CreateRow(scheduleNodes[index], index + 1));
            }
        }
        _workbookPart.Workbook.Save();
    }

    private Row CreateRow(ScheduledEvent.Node node, uint rowIndex)
    {
        var row = new Row { RowIndex = rowIndex };

        var values = GetValues(node).ToArray();
        for (int i = 0; i < values.Length; i++)
        {
            var cell = new Cell()
            {
                CellReference = $"{ConvertColumnIndexToColumnName(i + 1)}{rowIndex}",
                DataType = CellValues.String,
                CellValue = new CellValue(values[i]),
            };
            row.AppendChild(cell);
        }

        return row;
    }

    private string ConvertColumnIndexToColumnName(int columnIndex)
    {
        var columnName = new List<string>();
        while (columnIndex > 0)
        {
            // Example for column 28: modulo is 1, giving 'B', and columnIndex becomes 27/26 = 1.
            // The next pass gives modulo 0, 'A', and columnIndex 0. Reversed, the result is "AB".
            int modulo = (columnIndex - 1) % 26;
            columnIndex = (columnIndex - modulo) / 26;
            columnName.Add(_indexToStringMap[modulo]);
        }
        columnName.Reverse();
        return string.Join("", columnName);
    }
}
