using System;

using Lanrotor.Common.DataTypes;

using GUID = System.Guid;

namespace vsmPanel
{
    /// <summary>
    /// Every member is a numeric code shared by the panel client and the server, so a value must
    /// never change once in use. Most members take the previous value plus one, which means
    /// inserting, removing or reordering a line renumbers everything after it up to the next
    /// explicit value. New codes belong at the end of a block or in a gap.
    /// </summary>
    public enum EExpress
    {
        // general
        eeExpress_Wupp = 0xE5E1,
        /// <summary>
        /// Follows on from eeExpress_Wupp, giving 0xE5E2.
        /// </summary>
        eeExpress_Dich = 0xE5E2,

        // elementary
        eeExpress_Panel = 0x1000,
        /// <summary>
        /// Counts on from eeExpress_Panel, so this is 0x1001 and eeExpress_PageItem is 0x1005.
        /// </summary>
        eeExpress_Button,
        eeExpress_Scope,
        eeExpress_GadgetParameter,
        eeExpress_PageItems,
        eeExpress_PageItem,

        // page item types
        eeExpress_PageItem_Box,
        /// <summary>
        /// The page item types continue from eeExpress_PageItem: Box is 0x1006 and ShuffleView is
        /// 0x1019. That leaves 0x101A to 0x101F free before eeExpress_View, so at most six more
        /// page item types fit here before they would collide with it.
        /// </summary>
        eeExpress_PageItem_Scheduler,
        eeExpress_PageItem_View,
        eeExpress_PageItem_VisualLink,
        eeExpress_PageItem_DynamicButtons,
        eeExpress_PageItem_Map,
        eeExpress_PageItem_PeakMeter,
        eeExpress_PageItem_Alarms,
        eeExpress_PageItem_MediaPlayer,
        eeExpress_PageItem_Group,
        eeExpress_PageItem_Browser,
        eeExpress_PageItem_Storage,
        eeExpress_PageItem_Clock,
        eeExpress_PageItem_Image,
        eeExpress_PageItem_EditControl,
        eeExpress_PageItem_Text,
        eeExpress_PageItem_SignalList,
        eeExpress_PageItem_Filter,
        eeExpress_PageItem_GenericList,
        eeExpress_PageItem_ShuffleView,

        /// <summary>
        /// An explicit value starts a new block, so changes above this line cannot shift it. This
        /// block runs from 0x1020 (View) to 0x1037 (Layers).
        /// </summary>
        eeExpress_View = 0x1020,
        eeExpress_Target,
        eeExpress_Targets,
        eeExpress_Source,
        eeExpress_Sources,
        eeExpress_Entry,
        eeExpress_Signal,
        eeExpress_Labels,
        eeExpress_VisualLinkData,
        eeExpress_BoundTargetSignals,
        eeExpress_BoundSourceSignals,
        eeExpress_ScheduledEvent,
        eeExpress_ScheduledOccurrence,
        eeExpress_SchedulingData,
        eeExpress_Object,
        eeExpress_SchedulingChannel,
        eeExpress_Recording,    // recording description
        eeExpress_Commands,
        eeExpress_Family,
        eeExpress_Mode,
        eeExpress_ButtonMimics,
        eeExpress_ReportingEntry,
        eeExpress_LayerInfoPoolHandle,
        eeExpress_Layers,

        /// <summary>
        /// Stands alone at 0x1E00, well above the 0x1020 block.
        /// </summary>
        eeExpress_NotificationDelete = 0x1E00,

        // containers
        eeExpress_GUID = 0x2000,        // crosspoint identifier
        /// <summary>
        /// Follows on from eeExpress_GUID, giving 0x2001. Container codes from 0x2002 to 0x200F are
        /// free.
        /// </summary>
        eeExpress_ConfigurationGUID,    // configuration identifier (contains the GUID of a page)

        /// <summary>
        /// Starts a new run at 0x2010, so it does not depend on the two GUID codes above.
        /// </summary>
        eeExpress_Size = 0x2010,
        eeExpress_Point,
        eeExpress_Position,
        eeExpress_PathPhysical,
        eeExpress_PathVirtual,
        eeExpress_Occurrences,        // occurring actions
        eeExpress_Exclusions,        // ignored dates
        eeExpress_Actions,            // action references
        eeExpress_Action,            // action reference
        eeExpress_ModifiedNodes,    // modified node references
        eeExpress_ModifiedNode,        // modified node reference
        eeExpress_Timers,            // timer references
        eeExpress_Timer,            // timer reference
        eeExpress_PeakMeterStream,    // container for high throughput of peak meter data
        eeExpress_SelectionStyle,    // (vertical/horizontal) style of target selection in visual link
        eeExpress_ShowPooling,
        eeExpress_ExpandPooling,
        eeExpress_EditPooling,

        // structure members
        eeExpress_Number = 0x2100,
        eeExpress_Type,
        eeExpress_Index,
        eeExpress_Label,
        eeExpress_ValueString,
        eeExpress_SourceLabel,
        eeExpress_TargetLabel,
        eeExpress_TielineLabel,
        eeExpress_Value,
        eeExpress_SelectedTarget,
        eeExpress_SelectedSource,
        eeExpress_ConnectedSource,
        eeExpress_SelectedComponent,
        eeExpress_Attached,
        eeExpress_Picture,
        eeExpress_PictureIndex,
        eeExpress_Style,
        eeExpress_ColorForeground,
        eeExpress_ColorBackground,
        eeExpress_ActiveColorForeground,
        eeExpress_ActiveColorBackground,
        eeExpress_ViewState,
        eeExpress_Title,
        eeExpress_Values,
        eeExpress_Format,
        eeExpress_Minimum,
        eeExpress_Maximum,
        eeExpress_MinimumString,
        eeExpress_MaximumString,
        eeExpress_Text,
        eeExpress_ColorText,
        eeExpress_Alignment,
        eeExpress_ViewIdentifier,
        eeExpress_Name,
        eeExpress_Location,
        eeExpress_Comment,
        eeExpress_SourceEffective,
        eeExpress_SourcePhysical,
        eeExpress_SourceVirtual,
        eeExpress_SourcePrimary,
        eeExpress_TallyOnTarget,
        eeExpress_TallyOnSource,
        /// <summary>
        /// The underscore-prefixed members still hold their slots. Removing them would shift
        /// eeExpress_SourceLayer and every code after it.
        /// </summary>
        _eeExpress_SourceLayerMask,
        _eeExpress_TargetLayerMask,
        eeExpress_SourceLayer,
        eeExpress_TargetLayer,
        /// <summary>
        /// Keeps its slot for the same reason, and fixes the value of eeExpress_Version.
        /// </summary>
        _eeExpress_TielineMask,
        eeExpress_Version,
        eeExpress_Nick,
        eeExpress_Begin,
        eeExpress_End,
        eeExpress_Final,
        eeExpress_Interval,
        eeExpress_BeginAction,
        eeExpress_EndAction,
        eeExpress_ConflictAction,
        eeExpress_EndActionHoldoff,
        eeExpress_RepeatMode,
        eeExpress_Repeats,
        eeExpress_DayOfMonthMask,
        eeExpress_DayOfWeekMask,
        eeExpress_MonthMask,
        eeExpress_CreationIdentifier,
        eeExpress_Channel,
        eeExpress_ActiveTools,
        eeExpress_RecordingBin,
        eeExpress_State,
        eeExpress_CommandDialogOpen,
        eeExpress_OriginalBegin,
        eeExpress_ModifiedBegin,
        eeExpress_ModifiedEnd,
        eeExpress_StartRow,
        eeExpress_RowCount,
        eeExpress_Disabled,
        eeExpress_Preroll,
        eeExpress_RowHeight,
        eeExpress_MapIdentifier,
        eeExpress_ViewType,
        eeExpress_Channels,
        eeExpress_DefaultBlindSource,
        eeExpress_TimerReference,
        eeExpress_TimerBase,
        eeExpress_Conditions,
        eeExpress_BlinkAt,
        eeExpress_Layer,
        eeExpress_TielineLinks,
        eeExpress_VisualStyle,
        eeExpress_Segments,
        eeExpress_Effect,
        eeExpress_Stereo,
        eeExpress_ColorBlink,
        eeExpress_ActiveColorBlink,
        eeExpress_Image,
        eeExpress_ReferenceLabel,
        eeExpress_ModifiableLabel,
        eeExpress_ReleaseAction,
        eeExpress_ChannelType,
        eeExpress_Columns,
        eeExpress_Priority,
        eeExpress_Alarm,
        eeExpress_Alarms,
        eeExpress_ColorForegroundBlink,
        eeExpress_ColorBackgroundBlink,
        eeExpress_Trigger,
        eeExpress_AlarmStack,
        eeExpress_LogSignaled,
        eeExpress_LogIdle,
        eeExpress_LogInstructions,
        eeExpress_Factor,
        eeExpress_SysNick,
        eeExpress_Acknowledged,
        eeExpress_Processing,
        eeExpress_Origin,
        eeExpress_AcknowledgedBy,
        eeExpress_ProcessedBy,
        eeExpress_TypeString,
        eeExpress_Left,
        eeExpress_Right,
        eeExpress_Correlation,
        eeExpress_AlarmLeft,
        eeExpress_AlarmRight,
        eeExpress_AlarmCorrelation,
        eeExpress_VoiceMessage,
        eeExpress_Offset,
        eeExpress_ColorBorder,
        eeExpress_Processed,
        eeExpress_InitialURL,
        eeExpress_BaseURL,
        eeExpress_StorageBin,
        eeExpress_StorageFolder,
        eeExpress_StorageDisc,
        eeExpress_StoredAt,
        eeExpress_OpacityNormal,
        eeExpress_OpacityActive,
        eeExpress_Timezone,
        eeExpress_Hours,
        eeExpress_Minutes,
        eeExpress_Seconds,
        eeExpress_Digits,
        eeExpress_Timer1,
        eeExpress_Timer2,
        eeExpress_Date,
        eeExpress_Time,
        eeExpress_Colors,
        eeExpress_Ticks,
        eeExpress_InternalSignalType,
        eeExpress_SignalPoolName,
        eeExpress_Timestamp,
        eeExpress_Image_Normal,
        eeExpress_Image_Active,
        eeExpress_Image_Dim,
        eeExpress_ResourceIdentifier,
        eeExpress_ZOrder,
        eeExpress_StretchMode,
        eeExpress_BorderThickness,
        eeExpress_DpiAdjustment,
        eeExpress_OverlayStyle,
        eeExpress_Annotations,
        eeExpress_ConfirmationMode,
        eeExpress_ViewMode,
        eeExpress_TargetLockMode,
        eeExpress_ExternalIdentifier,
        eeExpress_AutomationIdentifier,
        eeExpress_SeriesIdentifier,
        eeExpress_Font,
        eeExpress_Layout,
        eeExpress_LayoutRef,
        eeExpress_LayoutString,
        eeExpress_LayoutContent,
        eeExpress_LockOwner,
        eeExpress_SourcePrimaryWithInternal,
        eeExpress_SelectedTargets,
        eeExpress_LabelUser,
        eeExpress_LabelDefault,
        eeExpress_SourceColumn,

        /// <summary>
        /// The blank lines only group the members. Numbering runs straight on from
        /// eeExpress_SourceColumn.
        /// </summary>
        eeExpress_Filter,
        eeExpress_UseMode,
        eeExpress_Hold,
        eeExpress_Decay,
        eeExpress_LowThreshold,
        eeExpress_HighThreshold,
        eeExpress_Low,
        eeExpress_Middle,
        eeExpress_High,
        eeExpress_Peak,
        eeExpress_Column,
        eeExpress_Row,
        eeExpress_GenericListCells,

        eeExpress_GenericListContentAction,
        eeExpress_GenericListContent,

        eeExpress_SignalGroup,
        eeExpress_Signals,
        eeExpress_SignalId,
        eeExpress_SignalLabel,
        eeExpress_SignalState,
        eeExpress_SignalSourceRsn,
        eeExpress_SignalSourceId,

        eeExpress_CaptionSize,
        eeExpress_TickmarksThinSize,
        eeExpress_TickmarksThickSize,
        eeExpress_LabelsSize,
        eeExpress_HeadFootSize,

        eeExpress_EntryMode,
        eeExpress_EntryRect,

        /// <summary>
        /// This is the last structure member. Its value must stay below 0x4000, the start of the
        /// flag block, which leaves plenty of room.
        /// </summary>
        eeExpress_Depreciate,

        // flags.
        eeExpress_IsWriteable = 0x4000,
        eeExpress_IsCommand,
        eeExpress_IsDefaultable,
        eeExpress_IsVirtual,
        eeExpress_IsTieline,
        /// <summary>
        /// The blank line after this member does not reset the count.
        /// eeExpress_IsReverted1x1_Source is 0x4006.
        /// </summary>
        eeExpress_IsReverted1x1,

        eeExpress_IsReverted1x1_Source,
        eeExpress_IsReverted1x1_Target,
        eeExpress_IsInvertedPath,
        eeExpress_IsRecording,
        eeExpress_ShowCaption,
        eeExpress_ReadOnly,
        eeExpress_IsBlindSource,
        eeExpress_IsClockSync,
        eeExpress_IsDownCounter,
        eeExpress_IsUpCounter,
        eeExpress_AcknowledgeRequired,
        eeExpress_Inline,
        eeExpress_ShowAcknowledged,
        eeExpress_ExpandingAlarms,
        eeExpress_ShowAlarmNames,
        eeExpress_Nuisance,
        eeExpress_EnableAlarmButtonLeftClick,
        eeExpress_ShowUserInfoOnButtons,
        eeExpress_EnableNuisance,
        eeExpress_ShowColors,
        eeExpress_ShowURL,
        eeExpress_EditURL,
        eeExpress_ShowNavigation,
        eeExpress_Persistent,
        eeExpress_Empty,
        eeExpress_Storable,
        eeExpress_AllowFolderCreate,
        eeExpress_AllowFolderRename,
        eeExpress_AllowFolderRemove,
        eeExpress_AllowDiscCreate,
        eeExpress_AllowDiscRename,
        eeExpress_AllowDiscRemove,
        eeExpress_AllowLoad,
        eeExpress_AllowStore,
        eeExpress_Ask,
        eeExpress_Visible,
        eeExpress_Locked,
        eeExpress_ShowCommitButton,
        eeExpress_ShowAttachmentName,
        eeExpress_IsAcknowledged,
        eeExpress_NoLoopback,
        eeExpress_isPrimary,
        eeExpress_isOnline,

        /// <summary>
        /// The alarm state codes are 0xF000, 0xF001 and 0xF002.
        /// </summary>
        eeExpress_State_AlarmIdle = 0xF000,
        eeExpress_State_AlarmSignaled,
        eeExpress_State_AlarmProcessing,

        // type identifiers
        eeExpressType_Container = 0xCCCC,
        /// <summary>
        /// Explicitly zero, so it does not count on from eeExpressType_Container. String is 1, Byte
        /// is 2, and so on up to UnsignedLong at 9.
        /// </summary>
        eeExpressType_Unknown = 0,
        eeExpressType_String,

        eeExpressType_Byte,
        eeExpressType_UnsignedByte,
        eeExpressType_Short,
        eeExpressType_UnsignedShort,
        eeExpressType_Integer,
        eeExpressType_UnsignedInteger,
        eeExpressType_Long,
        eeExpressType_UnsignedLong,

        /// <summary>
        /// Pinned at 16, which leaves 10 to 15 unassigned. From here the count runs Size 17, Point
        /// 18, Rectangle 19, and so on.
        /// </summary>
        eeExpressType_Bool = 16,

        eeExpressType_Size,
        eeExpressType_Point,
        eeExpressType_Rectangle,

        /// <summary>
        /// Keeps value 20. Removing it would move GUID from 21 to 20 and change every type code
        /// after it.
        /// </summary>
        eeExpressType_ObjectSerialNumber,    // unused
        eeExpressType_GUID,
        eeExpressType_RGB,
        eeExpressType_ByteArray,

        /// <summary>
        /// Double ends up as 24. The type codes 0 to 24 sit below every field code, so the two
        /// groups do not overlap.
        /// </summary>
        eeExpressType_Double,

        // matrix
        eeMatrix_Storage = 0x8000,
        eeMatrix_StorageBin,
        eeMatrix_Store,
        eeMatrix_StoreSignal,
        eeMatrix_Signal
    }
}
