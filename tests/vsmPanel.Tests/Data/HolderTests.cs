/*
 * Exercises the signal, view, gadget and storage holders by reading records built with the Ex
 * helpers and checking their indexers and EntriesUpdate events. Reads are collected until
 * EndUpdate, which the tests expect to raise one event listing the new and refreshed entries,
 * while RemoveLocal raises its own event with the removed ones.
 */
using vsmPanel;
using vsmPanel.Data;
using vsmPanel.Lib.Drawing;
using Xunit;
using static vsmPanel.Tests.Data.Ex;

namespace vsmPanel.Tests.Data;

public class HolderTests
{
    /// <summary>
    /// The name attribute comes first, followed by any extra attributes.
    /// </summary>
    static byte[] SignalRecord(ulong rsn, string name, params byte[][] more) =>
        Obj(EExpress.SIGNAL, rsn, new[] { Str(EExpress.SET_NAME, name) }.Concat(more).ToArray());

    [Fact]
    public void SignalHolder_creates_updates_and_removes_signals_with_one_event_per_batch()
    {
        var holder = new SignalHolder();
        var events = new List<EntriesUpdateEventArgs<Signal>>();
        holder.EntriesUpdate += (_, e) => events.Add(e);
        var collector = new Collector();

        holder.BeginUpdate();
        // One signal carrying a physical source, the tieline flag, labels at index 2, a signal
        // family 0x500 and a bound target entry at layer index 3.
        holder.ReadSignal(Node(SignalRecord(0x10, "CAM 1",
            Rsn(EExpress.SET_SOURCE_PHYSICAL, 0x99),
            Bool(EExpress.SET_TIELINE, true),
            Indexed(EExpress.SIGNAL_ATTRIBUTE_LABELS, 2, Str(EExpress.SET_LABEL, "&wide"), Str(EExpress.SET_USER_LABEL, "Cam")),
            Obj(EExpress.SIGNAL_FAMILY, 0x500, Str(EExpress.SET_NAME, "Cameras"), Rgb(EExpress.SET_BACKGROUND_COLOR, 0x10, 0x20, 0x30)),
            Obj(EExpress.SIGNAL_ATTRIBUTE_BOUND_TARGET, 0,
                Indexed(EExpress.BOUND_SIGNAL_ENTRY, 3, Rsn(EExpress.BOUND_SIGNAL_ENTRY_TARGET_RSN, 0x77))))), collector);
        holder.ReadSignal(Node(SignalRecord(0x11, "MON 1")), collector);
        // Events are held back until EndUpdate closes the batch.
        Assert.Empty(events);
        holder.EndUpdate();

        var created = Assert.Single(events);
        Assert.Equal(new[] { "CAM 1", "MON 1" }, created.NewEntries.Select(s => s.Name));
        var cam = holder[0x10];
        Assert.Equal(0x99UL, cam.SourcePhysical);
        Assert.True(cam.IsTieline);
        // The "&wide" label at index 2 is expected to show as the name followed by the label text
        // in parentheses, with no default label at that index.
        Assert.Equal("CAM 1 (wide)", cam.GetVisualLabel(2));
        Assert.Equal("Cam", cam.GetUserLabel(2));
        Assert.Null(cam.GetDefaultLabel(2));
        Assert.Equal("Cameras", holder.GetSignalFamily(0x500).Name);
        Assert.Equal(ColorArgb.FromRgb(0x10, 0x20, 0x30), holder.GetSignalFamily(0x500).BackgroundColor);
        var bound = Assert.Single(cam.BoundTargets);
        Assert.Equal((0x77UL, BoundSignalType.Target, 3), (bound.SignalRsn, bound.SignalType, bound.LayerIndex));
        // Each read signal is registered with the collector for refresh.
        Assert.Equal(2, collector.Refreshables.OfType<Signal>().Count());

        // A later batch refreshes the same instance and an empty batch raises nothing.
        holder.BeginUpdate();
        holder.ReadSignal(Node(SignalRecord(0x10, "CAM 1B")), collector);
        holder.EndUpdate();
        holder.BeginUpdate();
        holder.EndUpdate();

        Assert.Equal(2, events.Count);
        // A batch with only refreshed entries leaves NewEntries null rather than empty.
        Assert.Null(events[1].NewEntries);
        Assert.Same(cam, Assert.Single(events[1].RefreshedEntries));
        Assert.Equal("CAM 1B", cam.Name);

        // 0x12 was never read, so only MON 1 is reported as removed; the removal raises its own
        // third event without a batch.
        holder.RemoveLocal(new ulong[] { 0x11, 0x12 });

        Assert.Equal("MON 1", Assert.Single(events[2].RemovedEntries).Name);
        Assert.Equal(1, holder.EntryCount);
        Assert.Null(holder[0x11]);
    }

    [Fact]
    public void ViewHolder_reads_the_source_and_target_lists_into_their_own_sides()
    {
        var signals = new SignalHolder();
        var collector = new Collector();
        // The signals are read without EndUpdate, yet the view below still resolves them by rsn.
        signals.ReadSignal(Node(SignalRecord(0x10, "SRC A")), collector);
        signals.ReadSignal(Node(SignalRecord(0x11, "SRC B")), collector);
        signals.ReadSignal(Node(SignalRecord(0x20, "TRG A")), collector);
        var views = new ViewHolder(signals);
        var events = new List<EntriesUpdateEventArgs<View>>();
        views.EntriesUpdate += (_, e) => events.Add(e);

        static byte[] Entry(uint index, ulong signal) => Indexed(EExpress.VIEW_SIG_ENTRY, index, Rsn(EExpress.SIG_SIGNAL_RSN, signal));
        // Source count 3 with entries at slots 0, 2 and 5: slot 1 stays empty and slot 5 lies
        // beyond the count, and 0x12 names no signal that was read.
        views.ReadView(Node(Obj(EExpress.eeExpress_View, 0x700,
            List(EExpress.VIEW_SRC_SIGS, Int(EExpress.ATT_COUNT, 3), Entry(0, 0x10), Entry(2, 0x11), Entry(5, 0x12)),
            List(EExpress.VIEW_TRG_SIGS, Int(EExpress.ATT_COUNT, 1), Entry(0, 0x20)))), collector);
        views.EndUpdate();

        var view = Assert.Single(Assert.Single(events).NewEntries);
        Assert.Same(view, views[0x700]);
        Assert.Equal((3, 1), (view.SourceCount, view.TargetCount));
        Assert.Equal("SRC A", view.GetSource(0).Name);
        // A slot without an entry and an entry beyond the count stay empty.
        Assert.Null(view.GetSource(1));
        Assert.Equal("SRC B", view.GetSource(2).Name);
        Assert.Equal("TRG A", view.GetTarget(0).Name);

        // A second read carrying only the target list resizes it to 2 and moves TRG A to slot 1,
        // clearing slot 0, on the same View instance.
        views.ReadView(Node(Obj(EExpress.eeExpress_View, 0x700,
            List(EExpress.VIEW_TRG_SIGS, Int(EExpress.ATT_COUNT, 2), Entry(1, 0x20)))), collector);
        views.EndUpdate();

        Assert.Same(view, Assert.Single(events[1].RefreshedEntries));
        Assert.Null(view.GetTarget(0));
        Assert.Equal("TRG A", view.GetTarget(1).Name);
    }

    [Fact]
    public void GadgetHolder_reads_parameters_and_refreshes_the_same_gadget()
    {
        var holder = new GadgetHolder();
        var events = new List<EntriesUpdateEventArgs<Gadget>>();
        holder.EntriesUpdate += (_, e) => events.Add(e);
        var collector = new Collector();

        var gadget = holder.ReadGadget(Node(Obj(EExpress.ecSite_Gadget, 0x42,
            Str(EExpress.wdTitle, "Gain"), Int(EExpress.wdCy, 5), Int(EExpress.wdMin, -10), Int(EExpress.wdMax, 10),
            Bool(EExpress.wdRW, true), Str(EExpress.wdFormat, "%d dB"))), collector);
        // The second read names only wdCy, so the title, range, write flag and format from the
        // first read are kept while the value becomes 7.
        var again = holder.ReadGadget(Node(Obj(EExpress.ecSite_Gadget, 0x42, Int(EExpress.wdCy, 7))), collector);
        holder.EndUpdate();

        Assert.Same(gadget, again);
        Assert.Same(gadget, holder[0x42]);
        Assert.Equal(("Gain", 7, -10, 10, true, "%d dB"), (gadget.Title, gadget.Value, gadget.Min, gadget.Max, gadget.IsWrite, gadget.Format));
        var update = Assert.Single(events);
        // Without a BeginUpdate call, both reads still land in the one event that EndUpdate
        // raises, with the gadget listed as both new and refreshed.
        Assert.Same(gadget, Assert.Single(update.NewEntries));
        Assert.Same(gadget, Assert.Single(update.RefreshedEntries));
        // A record that is not a gadget is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => holder.ReadGadget(Node(Obj(EExpress.SIGNAL, 0x43)), collector));
    }

    [Fact]
    public void StorageHolder_builds_the_tree_and_removes_an_entry_from_its_folder()
    {
        var holder = new StorageHolder();
        var events = new List<EntriesUpdateEventArgs<StorageObject>>();
        holder.EntriesUpdate += (_, e) => events.Add(e);
        var collector = new Collector();
        // A local time; Time stores it as a file time, and StoredAt is expected to give the same
        // value back.
        var stored = new DateTime(2024, 5, 6, 7, 8, 9);

        // One nested record yields three entries: the root reads as a bin, the folder tree as a
        // folder, and the disc tree as a disc whose parent is that folder.
        var bin = holder.ReadStorageObject(Node(Obj(EExpress.SET_STORAGE_ROOT, 0x1,
            Str(EExpress.SET_NAME, "Bin"),
            Obj(EExpress.SET_STORAGE_FOLDER_TREE, 0x2, Str(EExpress.SET_NAME, "News"),
                Obj(EExpress.SET_STORAGE_DISC_TREE, 0x3, Str(EExpress.SET_NAME, "Opener"),
                    Bool(EExpress.SET_STORAGE_DISC_STORABLE, true), Time(EExpress.SET_STORAGE_STORE_TIME, stored))))), collector, null);
        holder.EndUpdate();

        Assert.Equal(StorageObjectKind.Bin, bin.Kind);
        var folder = (StorageFolder)holder[0x2];
        var disc = (StorageDisc)holder[0x3];
        Assert.Equal((StorageObjectKind.Folder, StorageObjectKind.Disc), (folder.Kind, disc.Kind));
        Assert.Same(folder, ((StorageFolder)bin)[0x2]);
        Assert.Same(folder, disc.Parent);
        Assert.True(disc.IsStorable);
        Assert.Equal(stored, disc.StoredAt);
        Assert.Equal(3, Assert.Single(events).NewEntries.Count);

        holder.RemoveLocal(new ulong[] { 0x3 });

        Assert.Same(disc, Assert.Single(events[1].RemovedEntries));
        // Removing the disc also takes it out of its folder's entries.
        Assert.Equal(0, folder.EntryCount);
        Assert.Null(holder[0x3]);
    }
}
