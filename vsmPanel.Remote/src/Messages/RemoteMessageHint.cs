/*
 * Numbers each kind of remote message; each XmlMessage subclass passes one of these to its base
 * constructor. Several names are aliases that share the values of PanelButtonDown (0x00) and
 * PanelButtonUp (0x01).
 */
namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Values to describe the type of the sent remote message
    /// </summary>
    public enum RemoteMessageHint
    {
        PanelButtonDown = 0x00,
        PanelButtonUp = 0x01,
        /// <summary>
        /// These four aliases all equal 0x00.
        /// </summary>
        PageButtonDown = PanelButtonDown,
        ButtonDown = PanelButtonDown,
        Press = PanelButtonDown,
        PanelButtonPress = PanelButtonDown,
        ButtonUp = PanelButtonUp,
        Release = PanelButtonUp,
        PanelButtonRelease = PanelButtonUp,
        SetButtonGadgetValue = 0x02,
        SchedulingCommand = 0x03,
        SchedulingEvent = 0x04,
        SchedulingEnquireRange = 0x05,
        /// <summary>
        /// SignalRemoveAssignmentMessage also uses this value and sends a Connect whose Source is
        /// null.
        /// </summary>
        XpointConnect = 0x06,
        XpointDisconnect = 0x07,
        ButtonLabel = 0x08,
        InsertSignal = 0x09,
        RemoveInsertedSignal = 0x0a,
        EventSelection = 0x0b,
        AlarmSelection = 0x0c,
        MultiReportSelection = 0x0d,
        ReportingEntry = 0x0e,
        S101Tunnel = 0x0f,
        EnquireReports = 0x10,
        DispatchBrowserCommand = 0x11,
        StorageObject = 0x12,
        StorageCommand = 0x13,
        /// <summary>
        /// ShuffleViewMessage is sent with this hint as well as UserInfoMessage.
        /// </summary>
        UserInfo = 0x14,
        Download = 0x15,
        TargetLock = 0x16,
        SignalClick = 0x17,
        SignalLabel = 0x18,
    }
}
