namespace vsmPanel.Properties {
    using System.Resources;
    using System.Reflection;

    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    global::System.Resources.ResourceManager _temp = new global::System.Resources.ResourceManager("vsmPanel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = _temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AcknowledgeEvent {
            get {
                return ResourceManager.GetString("AcknowledgeEvent", resourceCulture);
            }
        }
        
        internal static string Actions {
            get {
                return ResourceManager.GetString("Actions", resourceCulture);
            }
        }
        
        internal static string ActiveEvents {
            get {
                return ResourceManager.GetString("ActiveEvents", resourceCulture);
            }
        }
        
        public static string ActiveHostLabel {
            get {
                return ResourceManager.GetString("ActiveHostLabel", resourceCulture);
            }
        }
        
        internal static string AddCommentLabel {
            get {
                return ResourceManager.GetString("AddCommentLabel", resourceCulture);
            }
        }
        
        internal static string AlarmConfirmAcknowledge {
            get {
                return ResourceManager.GetString("AlarmConfirmAcknowledge", resourceCulture);
            }
        }
        
        internal static string AlarmConfirmCancelProcess {
            get {
                return ResourceManager.GetString("AlarmConfirmCancelProcess", resourceCulture);
            }
        }
        
        internal static string AlarmConfirmClearNuisance {
            get {
                return ResourceManager.GetString("AlarmConfirmClearNuisance", resourceCulture);
            }
        }
        
        internal static string AlarmConfirmMarkAsNuisance {
            get {
                return ResourceManager.GetString("AlarmConfirmMarkAsNuisance", resourceCulture);
            }
        }
        
        internal static string AlarmConfirmProcess {
            get {
                return ResourceManager.GetString("AlarmConfirmProcess", resourceCulture);
            }
        }
        
        internal static string AlarmConfirmUnacknowledge {
            get {
                return ResourceManager.GetString("AlarmConfirmUnacknowledge", resourceCulture);
            }
        }
        
        internal static string AlarmsBusButtonLabel {
            get {
                return ResourceManager.GetString("AlarmsBusButtonLabel", resourceCulture);
            }
        }
        
        internal static string AlarmsClearLogQuestion {
            get {
                return ResourceManager.GetString("AlarmsClearLogQuestion", resourceCulture);
            }
        }
        
        internal static string AlarmsSingleButtonLabel {
            get {
                return ResourceManager.GetString("AlarmsSingleButtonLabel", resourceCulture);
            }
        }
        
        internal static string AlarmStatusProcessing {
            get {
                return ResourceManager.GetString("AlarmStatusProcessing", resourceCulture);
            }
        }
        
        internal static string AlarmStatusSignaled {
            get {
                return ResourceManager.GetString("AlarmStatusSignaled", resourceCulture);
            }
        }
        
        internal static string AllEvents {
            get {
                return ResourceManager.GetString("AllEvents", resourceCulture);
            }
        }
        
        internal static string Annotations {
            get {
                return ResourceManager.GetString("Annotations", resourceCulture);
            }
        }
        
        internal static string ApplicationTitle {
            get {
                return ResourceManager.GetString("ApplicationTitle", resourceCulture);
            }
        }
        
        internal static string AudioPlayerErrorHelp {
            get {
                return ResourceManager.GetString("AudioPlayerErrorHelp", resourceCulture);
            }
        }
        
        internal static string AudioPlayerNoConnectionError {
            get {
                return ResourceManager.GetString("AudioPlayerNoConnectionError", resourceCulture);
            }
        }
        
        internal static string AudioPlayerReconnectButtonLabel {
            get {
                return ResourceManager.GetString("AudioPlayerReconnectButtonLabel", resourceCulture);
            }
        }
        
        internal static string BackupSource {
            get {
                return ResourceManager.GetString("BackupSource", resourceCulture);
            }
        }
        
        internal static string BeginTime {
            get {
                return ResourceManager.GetString("BeginTime", resourceCulture);
            }
        }
        
        internal static string BrowseButtonLabel {
            get {
                return ResourceManager.GetString("BrowseButtonLabel", resourceCulture);
            }
        }

        internal static string button_text_cancel {
            get {
                return ResourceManager.GetString("button_text_cancel", resourceCulture);
            }
        }
        
        internal static string button_text_no {
            get {
                return ResourceManager.GetString("button_text_no", resourceCulture);
            }
        }
        
        internal static string button_text_ok {
            get {
                return ResourceManager.GetString("button_text_ok", resourceCulture);
            }
        }
        
        internal static string button_text_yes {
            get {
                return ResourceManager.GetString("button_text_yes", resourceCulture);
            }
        }

        internal static string ButtonLabelReferenceText {
            get {
                return ResourceManager.GetString("ButtonLabelReferenceText", resourceCulture);
            }
        }
        
        internal static string CalendarButtonLabel {
            get {
                return ResourceManager.GetString("CalendarButtonLabel", resourceCulture);
            }
        }
        
        internal static string CancelButtonLabel {
            get {
                return ResourceManager.GetString("CancelButtonLabel", resourceCulture);
            }
        }
        
        internal static string CantModifyNode {
            get {
                return ResourceManager.GetString("CantModifyNode", resourceCulture);
            }
        }
        
        internal static string ChannelAssignment {
            get {
                return ResourceManager.GetString("ChannelAssignment", resourceCulture);
            }
        }
        
        internal static string ChannelColon {
            get {
                return ResourceManager.GetString("ChannelColon", resourceCulture);
            }
        }
        
        internal static string ChannelComboLabel {
            get {
                return ResourceManager.GetString("ChannelComboLabel", resourceCulture);
            }
        }
        
        internal static string CloneEvent {
            get {
                return ResourceManager.GetString("CloneEvent", resourceCulture);
            }
        }
        
        internal static string CloneOccurence {
            get {
                return ResourceManager.GetString("CloneOccurence", resourceCulture);
            }
        }
        
        internal static string CollisionDetected {
            get {
                return ResourceManager.GetString("CollisionDetected", resourceCulture);
            }
        }
        
        internal static string CollisionWarning {
            get {
                return ResourceManager.GetString("CollisionWarning", resourceCulture);
            }
        }
        
        internal static string ColorDialogTitle {
            get {
                return ResourceManager.GetString("ColorDialogTitle", resourceCulture);
            }
        }
        
        internal static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        internal static string CommentColon {
            get {
                return ResourceManager.GetString("CommentColon", resourceCulture);
            }
        }
        
        internal static string ConfigurationDialogTitle {
            get {
                return ResourceManager.GetString("ConfigurationDialogTitle", resourceCulture);
            }
        }
        
        internal static string Confirmation {
            get {
                return ResourceManager.GetString("Confirmation", resourceCulture);
            }
        }
        
        internal static string ConfirmPurgeChannel {
            get {
                return ResourceManager.GetString("ConfirmPurgeChannel", resourceCulture);
            }
        }
        
        internal static string ConfirmRemoveEvent {
            get {
                return ResourceManager.GetString("ConfirmRemoveEvent", resourceCulture);
            }
        }
        
        internal static string ConfirmRemoveStorageObject {
            get {
                return ResourceManager.GetString("ConfirmRemoveStorageObject", resourceCulture);
            }
        }
        
        public static string ConnectedState {
            get {
                return ResourceManager.GetString("ConnectedState", resourceCulture);
            }
        }
        
        public static string ConnectingState {
            get {
                return ResourceManager.GetString("ConnectingState", resourceCulture);
            }
        }
        
        internal static string ConnectionTabHeader {
            get {
                return ResourceManager.GetString("ConnectionTabHeader", resourceCulture);
            }
        }
        
        internal static string CopyEvent {
            get {
                return ResourceManager.GetString("CopyEvent", resourceCulture);
            }
        }
        
        internal static string CrashFileName {
            get {
                return ResourceManager.GetString("CrashFileName", resourceCulture);
            }
        }
        
        internal static string CreateNewEvent {
            get {
                return ResourceManager.GetString("CreateNewEvent", resourceCulture);
            }
        }
        
        internal static string CreateNewSeries {
            get {
                return ResourceManager.GetString("CreateNewSeries", resourceCulture);
            }
        }
        
        internal static string CreatePastEventQuestion {
            get {
                return ResourceManager.GetString("CreatePastEventQuestion", resourceCulture);
            }
        }
        
        internal static string CredentialWindowCaption {
            get {
                return ResourceManager.GetString("CredentialWindowCaption", resourceCulture);
            }
        }
        
        internal static string CredentialWindowMessage {
            get {
                return ResourceManager.GetString("CredentialWindowMessage", resourceCulture);
            }
        }

        internal static string DailyWeekly {
            get {
                return ResourceManager.GetString("DailyWeekly", resourceCulture);
            }
        }

        internal static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        internal static string DateTimePickerDialogTitle {
            get {
                return ResourceManager.GetString("DateTimePickerDialogTitle", resourceCulture);
            }
        }
        
        internal static string DeleteEvent {
            get {
                return ResourceManager.GetString("DeleteEvent", resourceCulture);
            }
        }
        
        internal static string DialogCancel {
            get {
                return ResourceManager.GetString("DialogCancel", resourceCulture);
            }
        }
        
        internal static string DialogOK {
            get {
                return ResourceManager.GetString("DialogOK", resourceCulture);
            }
        }
        
        internal static string DisableOccurrence {
            get {
                return ResourceManager.GetString("DisableOccurrence", resourceCulture);
            }
        }
        
        internal static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }
        
        internal static string EditEvent {
            get {
                return ResourceManager.GetString("EditEvent", resourceCulture);
            }
        }
        
        internal static string EditEventDialogTitle {
            get {
                return ResourceManager.GetString("EditEventDialogTitle", resourceCulture);
            }
        }
        
        internal static string EnableOccurrence {
            get {
                return ResourceManager.GetString("EnableOccurrence", resourceCulture);
            }
        }
        
        internal static string enablePrePostRoll {
            get {
                return ResourceManager.GetString("enablePrePostRoll", resourceCulture);
            }
        }
        
        internal static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string Event {
            get {
                return ResourceManager.GetString("Event", resourceCulture);
            }
        }
        
        internal static string EventDurationLabel {
            get {
                return ResourceManager.GetString("EventDurationLabel", resourceCulture);
            }
        }
        
        internal static string EventEndTimeLabel {
            get {
                return ResourceManager.GetString("EventEndTimeLabel", resourceCulture);
            }
        }
        
        internal static string EventFlagAcknowledge {
            get {
                return ResourceManager.GetString("EventFlagAcknowledge", resourceCulture);
            }
        }
        
        internal static string EventFlagProtect {
            get {
                return ResourceManager.GetString("EventFlagProtect", resourceCulture);
            }
        }
        
        internal static string EventFlags {
            get {
                return ResourceManager.GetString("EventFlags", resourceCulture);
            }
        }
        
        internal static string EventLength {
            get {
                return ResourceManager.GetString("EventLength", resourceCulture);
            }
        }
        
        internal static string EventLosesModifedNodes {
            get {
                return ResourceManager.GetString("EventLosesModifedNodes", resourceCulture);
            }
        }
        
        internal static string EventPriorityLabel {
            get {
                return ResourceManager.GetString("EventPriorityLabel", resourceCulture);
            }
        }
        
        internal static string EventPriorityLiveOnTape {
            get {
                return ResourceManager.GetString("EventPriorityLiveOnTape", resourceCulture);
            }
        }
        
        internal static string EventPriorityOnAir {
            get {
                return ResourceManager.GetString("EventPriorityOnAir", resourceCulture);
            }
        }
        
        internal static string EventPriorityPreparation {
            get {
                return ResourceManager.GetString("EventPriorityPreparation", resourceCulture);
            }
        }
        
        internal static string EventPriorityRehearsal {
            get {
                return ResourceManager.GetString("EventPriorityRehearsal", resourceCulture);
            }
        }
        
        internal static string EventRangeChangeHint {
            get {
                return ResourceManager.GetString("EventRangeChangeHint", resourceCulture);
            }
        }
        
        internal static string EventRangeCreateHint {
            get {
                return ResourceManager.GetString("EventRangeCreateHint", resourceCulture);
            }
        }
        
        internal static string EventRangeDeleteHint {
            get {
                return ResourceManager.GetString("EventRangeDeleteHint", resourceCulture);
            }
        }

        internal static string EventSeriesChoiceAll {
            get {
                return ResourceManager.GetString("EventSeriesChoiceAll", resourceCulture);
            }
        }

        internal static string EventSeriesChoiceSelect {
            get {
                return ResourceManager.GetString("EventSeriesChoiceSelect", resourceCulture);
            }
        }

        internal static string EventSeriesChoiceSingle {
            get {
                return ResourceManager.GetString("EventSeriesChoiceSingle", resourceCulture);
            }
        }

        internal static string EventSeriesDialogCaption {
            get {
                return ResourceManager.GetString("EventSeriesDialogCaption", resourceCulture);
            }
        }

        internal static string EventSeriesLabel {
            get {
                return ResourceManager.GetString("EventSeriesLabel", resourceCulture);
            }
        }

        internal static string EventStartTimeLabel {
            get {
                return ResourceManager.GetString("EventStartTimeLabel", resourceCulture);
            }
        }
        
        internal static string EventTitleLabel {
            get {
                return ResourceManager.GetString("EventTitleLabel", resourceCulture);
            }
        }

        internal static string ExecuteEventNowQuestion {
            get {
                return ResourceManager.GetString("ExecuteEventNowQuestion", resourceCulture);
            }
        }

        internal static string ExportButtonLabel {
            get {
                return ResourceManager.GetString("ExportButtonLabel", resourceCulture);
            }
        }

        internal static string FileNotFoundError {
            get {
                return ResourceManager.GetString("FileNotFoundError", resourceCulture);
            }
        }

        internal static string FindButtonLabel {
            get {
                return ResourceManager.GetString("FindButtonLabel", resourceCulture);
            }
        }

        internal static string FindSelection {
            get {
                return ResourceManager.GetString("FindSelection", resourceCulture);
            }
        }

        internal static string FirmwareAvailableMessage {
            get {
                return ResourceManager.GetString("FirmwareAvailableMessage", resourceCulture);
            }
        }

        internal static string FitToWindowLabel {
            get {
                return ResourceManager.GetString("FitToWindowLabel", resourceCulture);
            }
        }

        internal static string FramelessCheckLabel {
            get {
                return ResourceManager.GetString("FramelessCheckLabel", resourceCulture);
            }
        }

        internal static string FullScreenCheckLabel {
            get {
                return ResourceManager.GetString("FullScreenCheckLabel", resourceCulture);
            }
        }
        
        internal static string FutureRangeLabel {
            get {
                return ResourceManager.GetString("FutureRangeLabel", resourceCulture);
            }
        }

        internal static string GenericConfirmation {
            get {
                return ResourceManager.GetString("GenericConfirmation", resourceCulture);
            }
        }

        internal static string GenericErrorFormat {
            get {
                return ResourceManager.GetString("GenericErrorFormat", resourceCulture);
            }
        }

        internal static string GotoButtonLabel {
            get {
                return ResourceManager.GetString("GotoButtonLabel", resourceCulture);
            }
        }

        internal static string Host2Label {
            get {
                return ResourceManager.GetString("Host2Label", resourceCulture);
            }
        }

        internal static string Host3Label {
            get {
                return ResourceManager.GetString("Host3Label", resourceCulture);
            }
        }

        internal static string Host4Label {
            get {
                return ResourceManager.GetString("Host4Label", resourceCulture);
            }
        }

        internal static string Host5Label {
            get {
                return ResourceManager.GetString("Host5Label", resourceCulture);
            }
        }

        internal static string Host6Label {
            get {
                return ResourceManager.GetString("Host6Label", resourceCulture);
            }
        }

        internal static string HostBoxWatermark {
            get {
                return ResourceManager.GetString("HostBoxWatermark", resourceCulture);
            }
        }

        internal static string HostLabel {
            get {
                return ResourceManager.GetString("HostLabel", resourceCulture);
            }
        }

        internal static string IdLabel {
            get {
                return ResourceManager.GetString("IdLabel", resourceCulture);
            }
        }

        internal static string ImageMapError {
            get {
                return ResourceManager.GetString("ImageMapError", resourceCulture);
            }
        }

        internal static string InsertEvent {
            get {
                return ResourceManager.GetString("InsertEvent", resourceCulture);
            }
        }

        internal static string IntervalLongerThanDuration {
            get {
                return ResourceManager.GetString("IntervalLongerThanDuration", resourceCulture);
            }
        }

        internal static string InvalidDuration {
            get {
                return ResourceManager.GetString("InvalidDuration", resourceCulture);
            }
        }

        internal static string InvalidEventNameError {
            get {
                return ResourceManager.GetString("InvalidEventNameError", resourceCulture);
            }
        }

        internal static string InvalidTimeFrame {
            get {
                return ResourceManager.GetString("InvalidTimeFrame", resourceCulture);
            }
        }

        internal static string ItemSource {
            get {
                return ResourceManager.GetString("ItemSource", resourceCulture);
            }
        }

        internal static string ItemTarget {
            get {
                return ResourceManager.GetString("ItemTarget", resourceCulture);
            }
        }

        internal static string KeepModifiedNodesQuestion {
            get {
                return ResourceManager.GetString("KeepModifiedNodesQuestion", resourceCulture);
            }
        }

        internal static string LeaveUnchanged {
            get {
                return ResourceManager.GetString("LeaveUnchanged", resourceCulture);
            }
        }

        internal static string LeaveUnchangedMarkLabel {
            get {
                return ResourceManager.GetString("LeaveUnchangedMarkLabel", resourceCulture);
            }
        }

        internal static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }

        internal static string LoadingImage {
            get {
                return ResourceManager.GetString("LoadingImage", resourceCulture);
            }
        }

        public static string LocalHostNameLabel {
            get {
                return ResourceManager.GetString("LocalHostNameLabel", resourceCulture);
            }
        }

        internal static string LoopButtonToolTip {
            get {
                return ResourceManager.GetString("LoopButtonToolTip", resourceCulture);
            }
        }

        internal static string LoseModificationsAndEditEvent {
            get {
                return ResourceManager.GetString("LoseModificationsAndEditEvent", resourceCulture);
            }
        }

        internal static string MarkInButtonLabel {
            get {
                return ResourceManager.GetString("MarkInButtonLabel", resourceCulture);
            }
        }

        internal static string MarkInButtonToolTip {
            get {
                return ResourceManager.GetString("MarkInButtonToolTip", resourceCulture);
            }
        }

        internal static string MarkOutButtonLabel {
            get {
                return ResourceManager.GetString("MarkOutButtonLabel", resourceCulture);
            }
        }

        internal static string MarkOutButtonToolTip {
            get {
                return ResourceManager.GetString("MarkOutButtonToolTip", resourceCulture);
            }
        }

        internal static string MediaPlayerSelectFileMessage {
            get {
                return ResourceManager.GetString("MediaPlayerSelectFileMessage", resourceCulture);
            }
        }

        internal static string MissingChannel {
            get {
                return ResourceManager.GetString("MissingChannel", resourceCulture);
            }
        }
        
        internal static string MissingHostScreenCaption {
            get {
                return ResourceManager.GetString("MissingHostScreenCaption", resourceCulture);
            }
        }
        
        internal static string MissingHostScreenText {
            get {
                return ResourceManager.GetString("MissingHostScreenText", resourceCulture);
            }
        }
        
        internal static string ModifyOccurence {
            get {
                return ResourceManager.GetString("ModifyOccurence", resourceCulture);
            }
        }
        
        internal static string MuteBlind {
            get {
                return ResourceManager.GetString("MuteBlind", resourceCulture);
            }
        }
        
        internal static string MuteBlindDefault {
            get {
                return ResourceManager.GetString("MuteBlindDefault", resourceCulture);
            }
        }
        
        internal static string MuteMarkLabel {
            get {
                return ResourceManager.GetString("MuteMarkLabel", resourceCulture);
            }
        }
        
        internal static string NameColon {
            get {
                return ResourceManager.GetString("NameColon", resourceCulture);
            }
        }

        internal static string NewEventButtonLabel {
            get {
                return ResourceManager.GetString("NewEventButtonLabel", resourceCulture);
            }
        }

        internal static string NewEventName {
            get {
                return ResourceManager.GetString("NewEventName", resourceCulture);
            }
        }

        internal static string NoGuidError {
            get {
                return ResourceManager.GetString("NoGuidError", resourceCulture);
            }
        }

        internal static string NoSearchResults {
            get {
                return ResourceManager.GetString("NoSearchResults", resourceCulture);
            }
        }

        internal static string NowButtonLabel {
            get {
                return ResourceManager.GetString("NowButtonLabel", resourceCulture);
            }
        }

        internal static string OccurrenceDurationLongerThanInterval {
            get {
                return ResourceManager.GetString("OccurrenceDurationLongerThanInterval", resourceCulture);
            }
        }
        
        internal static string OccurrencesCollided {
            get {
                return ResourceManager.GetString("OccurrencesCollided", resourceCulture);
            }
        }
        
        internal static string OkButtonLabel {
            get {
                return ResourceManager.GetString("OkButtonLabel", resourceCulture);
            }
        }

        internal static string PanelNumberDialogTitle {
            get {
                return ResourceManager.GetString("PanelNumberDialogTitle", resourceCulture);
            }
        }
        
        internal static string PanelNumberLabel {
            get {
                return ResourceManager.GetString("PanelNumberLabel", resourceCulture);
            }
        }
        
        internal static string PastRangeLabel {
            get {
                return ResourceManager.GetString("PastRangeLabel", resourceCulture);
            }
        }

        internal static string PeakMeterOverrideLabel {
            get {
                return ResourceManager.GetString("PeakMeterOverrideLabel", resourceCulture);
            }
        }

        internal static string PeakMeterSilenceUnderrangeLabel {
            get {
                return ResourceManager.GetString("PeakMeterSilenceUnderrangeLabel", resourceCulture);
            }
        }

        internal static string PeripheralsPortLabel {
            get {
                return ResourceManager.GetString("PeripheralsPortLabel", resourceCulture);
            }
        }

        internal static string PlayButtonToolTip {
            get {
                return ResourceManager.GetString("PlayButtonToolTip", resourceCulture);
            }
        }

        internal static string postroll {
            get {
                return ResourceManager.GetString("postroll", resourceCulture);
            }
        }
        
        internal static string preroll {
            get {
                return ResourceManager.GetString("preroll", resourceCulture);
            }
        }
        
        internal static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }
        
        internal static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }
        
        internal static string ReleaseSelection {
            get {
                return ResourceManager.GetString("ReleaseSelection", resourceCulture);
            }
        }
        
        internal static string Remaining {
            get {
                return ResourceManager.GetString("Remaining", resourceCulture);
            }
        }
        
        internal static string RemoteHostAddressLabel {
            get {
                return ResourceManager.GetString("RemoteHostAddressLabel", resourceCulture);
            }
        }

        internal static string RemoteHostNameLabel {
            get {
                return ResourceManager.GetString("RemoteHostNameLabel", resourceCulture);
            }
        }

        internal static string RenderCapabilityWarning {
            get {
                return ResourceManager.GetString("RenderCapabilityWarning", resourceCulture);
            }
        }

        internal static string ReportDialogTitle {
            get {
                return ResourceManager.GetString("ReportDialogTitle", resourceCulture);
            }
        }
        
        internal static string ReportsAcknowledgedAt {
            get {
                return ResourceManager.GetString("ReportsAcknowledgedAt", resourceCulture);
            }
        }
        
        internal static string ReportsAcknowledgedBy {
            get {
                return ResourceManager.GetString("ReportsAcknowledgedBy", resourceCulture);
            }
        }
        
        internal static string ReportsAcknowledgeMenuItem {
            get {
                return ResourceManager.GetString("ReportsAcknowledgeMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsAlarmColumn {
            get {
                return ResourceManager.GetString("ReportsAlarmColumn", resourceCulture);
            }
        }
        
        internal static string ReportsBeginColumn {
            get {
                return ResourceManager.GetString("ReportsBeginColumn", resourceCulture);
            }
        }
        
        internal static string ReportsCancelProcessMenuItem {
            get {
                return ResourceManager.GetString("ReportsCancelProcessMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsCriticalHeader {
            get {
                return ResourceManager.GetString("ReportsCriticalHeader", resourceCulture);
            }
        }
        
        internal static string ReportsCurrentHeader {
            get {
                return ResourceManager.GetString("ReportsCurrentHeader", resourceCulture);
            }
        }
        
        internal static string ReportsEditMenuItem {
            get {
                return ResourceManager.GetString("ReportsEditMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsEnableMenuItem {
            get {
                return ResourceManager.GetString("ReportsEnableMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsEndColumn {
            get {
                return ResourceManager.GetString("ReportsEndColumn", resourceCulture);
            }
        }
        
        internal static string ReportsExportAllMenuItem {
            get {
                return ResourceManager.GetString("ReportsExportAllMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsExportAndClearMenuItem {
            get {
                return ResourceManager.GetString("ReportsExportAndClearMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsExportFilter {
            get {
                return ResourceManager.GetString("ReportsExportFilter", resourceCulture);
            }
        }
        
        internal static string ReportsExportSelectedMenuItem {
            get {
                return ResourceManager.GetString("ReportsExportSelectedMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsFindMenuItem {
            get {
                return ResourceManager.GetString("ReportsFindMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsHistory {
            get {
                return ResourceManager.GetString("ReportsHistory", resourceCulture);
            }
        }
        
        internal static string ReportsHistoryDialogTitle {
            get {
                return ResourceManager.GetString("ReportsHistoryDialogTitle", resourceCulture);
            }
        }
        
        internal static string ReportsHistoryDownloadingMessage {
            get {
                return ResourceManager.GetString("ReportsHistoryDownloadingMessage", resourceCulture);
            }
        }
        
        internal static string ReportsHistoryExportAllLabel {
            get {
                return ResourceManager.GetString("ReportsHistoryExportAllLabel", resourceCulture);
            }
        }
        
        internal static string ReportsHistoryExportCurrentLabel {
            get {
                return ResourceManager.GetString("ReportsHistoryExportCurrentLabel", resourceCulture);
            }
        }
        
        internal static string ReportsLogHeader {
            get {
                return ResourceManager.GetString("ReportsLogHeader", resourceCulture);
            }
        }
        
        internal static string ReportsLogHighPriorityHeader {
            get {
                return ResourceManager.GetString("ReportsLogHighPriorityHeader", resourceCulture);
            }
        }
        
        internal static string ReportsLogLowPriorityHeader {
            get {
                return ResourceManager.GetString("ReportsLogLowPriorityHeader", resourceCulture);
            }
        }
        
        internal static string ReportsLogNormalPriorityHeader {
            get {
                return ResourceManager.GetString("ReportsLogNormalPriorityHeader", resourceCulture);
            }
        }
        
        internal static string ReportsLogNuisanceHeader {
            get {
                return ResourceManager.GetString("ReportsLogNuisanceHeader", resourceCulture);
            }
        }
        
        internal static string ReportsLogSignaledColumn {
            get {
                return ResourceManager.GetString("ReportsLogSignaledColumn", resourceCulture);
            }
        }
        
        internal static string ReportsMarkAsNuisanceMenuItem {
            get {
                return ResourceManager.GetString("ReportsMarkAsNuisanceMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsMultilineHeader {
            get {
                return ResourceManager.GetString("ReportsMultilineHeader", resourceCulture);
            }
        }
        
        internal static string ReportsNameColumn {
            get {
                return ResourceManager.GetString("ReportsNameColumn", resourceCulture);
            }
        }

        internal static string ReportsNuisanceMenuItem {
            get {
                return ResourceManager.GetString("ReportsNuisanceMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsPriorityColumn {
            get {
                return ResourceManager.GetString("ReportsPriorityColumn", resourceCulture);
            }
        }
        
        internal static string ReportsProcessedBy {
            get {
                return ResourceManager.GetString("ReportsProcessedBy", resourceCulture);
            }
        }
        
        internal static string ReportsProcessingSince {
            get {
                return ResourceManager.GetString("ReportsProcessingSince", resourceCulture);
            }
        }
        
        internal static string ReportsProcessMenuItem {
            get {
                return ResourceManager.GetString("ReportsProcessMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsSendToXyMenuItem {
            get {
                return ResourceManager.GetString("ReportsSendToXyMenuItem", resourceCulture);
            }
        }
        
        internal static string ReportsSourceColumn {
            get {
                return ResourceManager.GetString("ReportsSourceColumn", resourceCulture);
            }
        }
        
        internal static string ReportsTargetColumn {
            get {
                return ResourceManager.GetString("ReportsTargetColumn", resourceCulture);
            }
        }

        internal static string ResourceListLabel {
            get {
                return ResourceManager.GetString("ResourceListLabel", resourceCulture);
            }
        }

        internal static string ReturnToNow {
            get {
                return ResourceManager.GetString("ReturnToNow", resourceCulture);
            }
        }

        internal static string SchedulingBar {
            get {
                return ResourceManager.GetString("SchedulingBar", resourceCulture);
            }
        }

        internal static string SchedulingTabHeader {
            get {
                return ResourceManager.GetString("SchedulingTabHeader", resourceCulture);
            }
        }

        internal static string SearchBackRadioLabel {
            get {
                return ResourceManager.GetString("SearchBackRadioLabel", resourceCulture);
            }
        }

        internal static string SearchButtonLabel {
            get {
                return ResourceManager.GetString("SearchButtonLabel", resourceCulture);
            }
        }

        internal static string SearchFirstRadioLabel {
            get {
                return ResourceManager.GetString("SearchFirstRadioLabel", resourceCulture);
            }
        }

        internal static string SearchForwardRadioLabel {
            get {
                return ResourceManager.GetString("SearchForwardRadioLabel", resourceCulture);
            }
        }

        internal static string SeriesTooltipHint {
            get {
                return ResourceManager.GetString("SeriesTooltipHint", resourceCulture);
            }
        }
        
        internal static string SingleEventDateLabel {
            get {
                return ResourceManager.GetString("SingleEventDateLabel", resourceCulture);
            }
        }

        internal static string SingleServerLabel {
            get {
                return ResourceManager.GetString("SingleServerLabel", resourceCulture);
            }
        }

        internal static string Source {
            get {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }
        
        internal static string SourceColon {
            get {
                return ResourceManager.GetString("SourceColon", resourceCulture);
            }
        }

        internal static string StopButtonToolTip {
            get {
                return ResourceManager.GetString("StopButtonToolTip", resourceCulture);
            }
        }

        internal static string StorageAddDiscMenuItem {
            get {
                return ResourceManager.GetString("StorageAddDiscMenuItem", resourceCulture);
            }
        }
        
        internal static string StorageAddFolderMenuItem {
            get {
                return ResourceManager.GetString("StorageAddFolderMenuItem", resourceCulture);
            }
        }
        
        internal static string StorageEditEntryDialogTitle {
            get {
                return ResourceManager.GetString("StorageEditEntryDialogTitle", resourceCulture);
            }
        }
        
        internal static string StorageEntryNameLabel {
            get {
                return ResourceManager.GetString("StorageEntryNameLabel", resourceCulture);
            }
        }
        
        internal static string StorageEntryStoreLabel {
            get {
                return ResourceManager.GetString("StorageEntryStoreLabel", resourceCulture);
            }
        }
        
        internal static string StorageLoadMenuItem {
            get {
                return ResourceManager.GetString("StorageLoadMenuItem", resourceCulture);
            }
        }
        
        internal static string StorageNewDiscName {
            get {
                return ResourceManager.GetString("StorageNewDiscName", resourceCulture);
            }
        }
        
        internal static string StorageNewFolderName {
            get {
                return ResourceManager.GetString("StorageNewFolderName", resourceCulture);
            }
        }
        
        public static string StorageObjectIndexLabel {
            get {
                return ResourceManager.GetString("StorageObjectIndexLabel", resourceCulture);
            }
        }
        
        public static string StorageObjectLabel {
            get {
                return ResourceManager.GetString("StorageObjectLabel", resourceCulture);
            }
        }
        
        internal static string StorageRemoveMenuItem {
            get {
                return ResourceManager.GetString("StorageRemoveMenuItem", resourceCulture);
            }
        }
        
        internal static string StorageRenameMenuItem {
            get {
                return ResourceManager.GetString("StorageRenameMenuItem", resourceCulture);
            }
        }
        
        internal static string StorageStoreMenuItem {
            get {
                return ResourceManager.GetString("StorageStoreMenuItem", resourceCulture);
            }
        }

        internal static string SystemNick {
            get {
                return ResourceManager.GetString("SystemNick", resourceCulture);
            }
        }

        internal static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }

        internal static string ViewTabHeader {
            get {
                return ResourceManager.GetString("ViewTabHeader", resourceCulture);
            }
        }

        internal static string WaitingForHost {
            get {
                return ResourceManager.GetString("WaitingForHost", resourceCulture);
            }
        }
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        internal static string WeeklyEventWarning {
            get {
                return ResourceManager.GetString("WeeklyEventWarning", resourceCulture);
            }
        }
        
        internal static string ZoomLabel {
            get {
                return ResourceManager.GetString("ZoomLabel", resourceCulture);
            }
        }
        
        internal static string ZoomRangeLabel {
            get {
                return ResourceManager.GetString("ZoomRangeLabel", resourceCulture);
            }
        }
    }
}
