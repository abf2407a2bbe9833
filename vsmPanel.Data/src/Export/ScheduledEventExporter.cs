  /*
   * Writes a sequence of scheduled-event nodes to a file, either as delimited text or as an
   * OpenXML spreadsheet workbook, after rejecting null arguments. Each public entry point opens
   * its output inside a using block and hands it to a format-specific exporter. The writer or
   * document is therefore disposed once Export returns or throws. Both exporters share a base
   * class that turns one node into a row of strings.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.IO;

  using DocumentFormat.OpenXml;
  using DocumentFormat.OpenXml.Packaging;

  using vsmPanel.Data.Export.Impl;
  using Lanrotor.Common.Validation;

  namespace vsmPanel.Data.Export
  {
    public static class ScheduledEventExporter {

      public static void ExportToCsv(IEnumerable<ScheduledEvent.Node> nodes, string filename, string delimiter) {
        AssertNotNull(nodes);
        AssertNotNull(filename);
        AssertNotNull(delimiter);

        using (var writer = new StreamWriter(filename))
          new Impl.ScheduledEventCsvExporter(nodes, writer, delimiter).Export();
      }

      public static void ExportToExcel(IEnumerable<ScheduledEvent.Node> nodes, string filename) {
        AssertNotNull(nodes);
        AssertNotNull(filename);

        using (var spreadsheet = SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.Workbook, true))
          new Impl.ScheduledEventExcelExporter(nodes, spreadsheet).Export();
      }

      private static void AssertNotNull<T>(T obj) where T:class {
        Contract.ArgumentNotNull(obj, nameof(obj));
      }
    }


    internal abstract class ScheduledEventExporterBase
    {
      internal abstract void Export();

      protected ScheduledEventExporterBase(IEnumerable<ScheduledEvent.Node> nodes) {
        this.Nodes = nodes;
      }

      protected IEnumerable<ScheduledEvent.Node> Nodes {get;}

      /// <summary>
      /// Builds one row from the node: system nick, the channels joined with ", ", pre-roll start,
      /// begin, end, post-roll end, name, short name, comment and the two identifiers, followed by
      /// one column per annotation index. The pre-roll and post-roll columns stay empty unless the
      /// roll is longer than one tick.
      /// </summary>
      protected IEnumerable<String> GetValues(ScheduledEvent.Node node) {
        var d = node.Event;
        var start = node.Begin;
        var end = node.End;

        var preroll = d.Preroll > TimeSpan.FromTicks(1) ? (start - d.Preroll).ToString() : string.Empty;
        var postroll = d.Postroll > TimeSpan.FromTicks(1) ? (end + d.Postroll).ToString() : string.Empty;

        var annotationIndices = new List<int>(from ch in d.Channels from a in ch.Annotations select a.Index );

        // The column count is the highest annotation index on any channel plus one. For example,
        // indices {0, 3} give four columns, and slots 1 and 2 are filled from the event's own
        // Annotations map or left as "". With no channel annotations, no columns are added.
        var annoationNumber = annotationIndices.Count > 0 ? annotationIndices.Max() + 1 : 0;

        var annoatations = new string[annoationNumber];
        for (var pos = 0; pos < annoatations.Length; pos++) {
          string annotation;
          annoatations[pos] = d.Annotations.TryGetValue(pos, out annotation) ? annotation : "";
        }

        return new []{d.SystemNick, string.Join(", ", d.Channels), preroll, start.ToString(), end.ToString(),
          postroll, d.Name, d.ShortName, d.Comment, d.AutomationIdentifier, d.SeriesIdentifier}.Concat(annoatations);
      }
    }
  }
