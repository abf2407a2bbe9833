/*
 * Defines the codes that name an express record's content and its value type, which the record
 * header holds in its two-byte ContentId and Type fields. The eeExpress_* members come in runs by
 * kind: elementary and page item containers from 0x1000, containers from 0x2000, structure members
 * from 0x2100, flags from 0x4000 and alarm states from 0xF000. Each run starts at an explicit
 * value and grows by C#'s previous-plus-one rule. Type identifiers share the enum and restart at
 * zero, and matrix codes sit at 0x8000. The later members are either new explicit blocks or
 * aliases that give existing codes the readers' names, so one value often has several names.
 */
using System;

using GUID = System.Guid;

namespace vsmPanel
{
    /// <summary>
    /// The underlying type is int, but the largest code is 0xF000, so every member fits the two
    /// bytes that Express.Record writes for ContentId and Type. C# accepts duplicate values without
    /// complaint, which has two effects. Enum.ToString may print any one of the names that share a
    /// value. A switch cannot use two names of one value as separate case labels.
    /// </summary>
    public enum EExpress
    {
        // general
        eeExpress_Wupp = 0xE5E1,
        /// <summary>
        /// Set explicitly to one past eeExpress_Wupp, so moving or removing that member does not
        /// shift this code.
        /// </summary>
        eeExpress_Dich = 0xE5E2,

        // elementary
        eeExpress_Panel = 0x1000,
        /// <summary>
        /// Takes 0x1001 from eeExpress_Panel at 0x1000. Inserting a member anywhere in this run
        /// moves every later member, including the page item types, by one code.
        /// </summary>
        eeExpress_Button,
        eeExpress_Scope,
        eeExpress_GadgetParameter,
        eeExpress_PageItems,
        /// <summary>
        /// 0x1005. The PageItem alias takes this value, and eeExpress_PageItem_Box after it
        /// continues at 0x1006.
        /// </summary>
        eeExpress_PageItem,

        // page item types
        eeExpress_PageItem_Box,
        /// <summary>
        /// The page item types continue from eeExpress_PageItem: Box is 0x1006 and ShuffleView is
        /// 0x1019. That leaves 0x101A to 0x101F before eeExpress_View; PMD_PAGE_HMI (near the end)
        /// takes 0x101A, so at most five more page item types fit here before they would collide.
        /// </summary>
        eeExpress_PageItem_Scheduler,
        /// <summary>
        /// 0x1008, because eeExpress_PageItem_Scheduler is 0x1007. PMD_PAGE_VIEW below carries the
        /// same value.
        /// </summary>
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
        /// <summary>
        /// 0x1019, the last implicit code of the run. A member inserted above it would push it to
        /// 0x101A, which PMD_PAGE_HMI already holds. Because duplicates compile, that clash would
        /// raise no error.
        /// </summary>
        eeExpress_PageItem_ShuffleView,

        /// <summary>
        /// The explicit 0x1020 restarts numbering, so adding page item types cannot move this
        /// block.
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
        /// <summary>
        /// 0x1037, the end of the run. Codes 0x1038 to 0x103F stay free, eight in all, before
        /// PanelScopeSelection at 0x1040.
        /// </summary>
        eeExpress_Layers,

        /// <summary>
        /// Stands alone at 0x1E00. The next member sets its own value, so nothing continues from
        /// here.
        /// </summary>
        eeExpress_NotificationDelete = 0x1E00,

        // containers
        eeExpress_GUID = 0x2000,        // crosspoint identifier
        /// <summary>
        /// 0x2001. The codes up to 0x200F are unassigned because eeExpress_Size is explicit.
        /// </summary>
        eeExpress_ConfigurationGUID,    // configuration identifier (contains the GUID of a page)

        /// <summary>
        /// The content code 0x2010 says which field a record holds, while eeExpressType_Size (17)
        /// says how to read its data. A size record therefore carries both numbers in its header.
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
        /// <summary>
        /// 0x2021. The container run can grow up to 0x20FF before it meets eeExpress_Number at
        /// 0x2100.
        /// </summary>
        eeExpress_EditPooling,

        // structure members
        eeExpress_Number = 0x2100,
        /// <summary>
        /// 0x2101, one past eeExpress_Number. The wdType alias names this content code and is
        /// unrelated to the eeExpressType_* values.
        /// </summary>
        eeExpress_Type,
        eeExpress_Index,
        eeExpress_Label,
        eeExpress_ValueString,
        eeExpress_SourceLabel,
        eeExpress_TargetLabel,
        eeExpress_TielineLabel,
        /// <summary>
        /// 0x2108, shared by EX_VALUE and wdCy.
        /// </summary>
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
        /// The underscore-prefixed members still hold their place in the run. Deleting this one
        /// would move every later member down by one, for example eeExpress_SourceLayer from 0x212C
        /// to 0x212B.
        /// </summary>
        _eeExpress_SourceLayerMask,
        _eeExpress_TargetLayerMask,
        eeExpress_SourceLayer,
        eeExpress_TargetLayer,
        /// <summary>
        /// 0x212E. Like the other underscore-prefixed members, it keeps eeExpress_Version at
        /// 0x212F.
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
        /// <summary>
        /// 0x21AE. A blank line does not restart an enum run, so eeExpress_Filter continues at
        /// 0x21AF.
        /// </summary>
        eeExpress_SourceColumn,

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
        /// <summary>
        /// 0x21BB. eeExpress_GenericListContentAction follows at 0x21BC.
        /// </summary>
        eeExpress_GenericListCells,

        eeExpress_GenericListContentAction,
        eeExpress_GenericListContent,

        /// <summary>
        /// 0x21BE, which starts the signal fields aliased as SignalPath_* below; SignalId is
        /// 0x21C0.
        /// </summary>
        eeExpress_SignalGroup,
        eeExpress_Signals,
        eeExpress_SignalId,
        eeExpress_SignalLabel,
        eeExpress_SignalState,
        eeExpress_SignalSourceRsn,
        eeExpress_SignalSourceId,

        /// <summary>
        /// 0x21C5, the code of SPINFontSizeCaption.
        /// </summary>
        eeExpress_CaptionSize,
        eeExpress_TickmarksThinSize,
        eeExpress_TickmarksThickSize,
        eeExpress_LabelsSize,
        eeExpress_HeadFootSize,

        eeExpress_EntryMode,
        eeExpress_EntryRect,

        /// <summary>
        /// 0x21CC, the last member of this run. Any member appended without a value takes 0x21CD,
        /// and so on up to 0x21FF.
        /// </summary>
        eeExpress_Depreciate,

        // flags.
        eeExpress_IsWriteable = 0x4000,
        /// <summary>
        /// 0x4001, one past eeExpress_IsWriteable at 0x4000.
        /// </summary>
        eeExpress_IsCommand,
        eeExpress_IsDefaultable,
        eeExpress_IsVirtual,
        eeExpress_IsTieline,
        eeExpress_IsReverted1x1,

        /// <summary>
        /// 0x4006, continuing from eeExpress_IsReverted1x1 at 0x4005 despite the blank line.
        /// </summary>
        eeExpress_IsReverted1x1_Source,
        eeExpress_IsReverted1x1_Target,
        eeExpress_IsInvertedPath,
        /// <summary>
        /// 0x4009. PMD_RECORDING aliases this flag, not eeExpress_Recording, which is the container
        /// code 0x1030.
        /// </summary>
        eeExpress_IsRecording,
        eeExpress_ShowCaption,
        /// <summary>
        /// 0x400B. ReadOnly, RsnList_ReadOnly and SPINIsReadOnly all name this value.
        /// </summary>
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
        /// <summary>
        /// 0x4030. The codes up to 0x403F remain free, fifteen in all, before EX_OVERLAY_ASSIGNED.
        /// </summary>
        eeExpress_isOnline,

        /// <summary>
        /// 0xF000 through 0xF002 are the highest codes in the enum and still fit in two bytes.
        /// </summary>
        eeExpress_State_AlarmIdle = 0xF000,
        eeExpress_State_AlarmSignaled,
        eeExpress_State_AlarmProcessing,

        // type identifiers
        eeExpressType_Container = 0xCCCC,
        /// <summary>
        /// The explicit zero restarts numbering after 0xCCCC. Without it, eeExpressType_String
        /// would be 0xCCCD instead of 1.
        /// </summary>
        eeExpressType_Unknown = 0,
        /// <summary>
        /// Value 1. Express.Str writes the UTF-8 bytes followed by one terminating zero byte.
        /// </summary>
        eeExpressType_String,

        eeExpressType_Byte,
        eeExpressType_UnsignedByte,
        eeExpressType_Short,
        eeExpressType_UnsignedShort,
        /// <summary>
        /// Value 6, aliased as Int. Express.Int writes the four bytes that BitConverter gives for
        /// the int.
        /// </summary>
        eeExpressType_Integer,
        eeExpressType_UnsignedInteger,
        eeExpressType_Long,
        /// <summary>
        /// Value 9. The values 10 to 15 stay unassigned because eeExpressType_Bool is explicit.
        /// </summary>
        eeExpressType_UnsignedLong,

        /// <summary>
        /// Value 16. Express.Bool writes a single byte, 1 for true and 0 for false.
        /// </summary>
        eeExpressType_Bool = 16,

        /// <summary>
        /// Value 17. The data is two ints, width then height, for 8 bytes.
        /// </summary>
        eeExpressType_Size,
        eeExpressType_Point,
        /// <summary>
        /// Value 19. The data is four ints, left, top, right and bottom, for 16 bytes.
        /// </summary>
        eeExpressType_Rectangle,

        eeExpressType_ObjectSerialNumber,    // unused
        /// <summary>
        /// Value 21. Express.Guid writes the 16 bytes of Guid.ToByteArray.
        /// </summary>
        eeExpressType_GUID,
        /// <summary>
        /// Value 22, aliased as Cfgcolor. The data is four bytes: red, green, blue and a zero.
        /// </summary>
        eeExpressType_RGB,
        /// <summary>
        /// Value 23, aliased as Binary.
        /// </summary>
        eeExpressType_ByteArray,

        /// <summary>
        /// Value 24, continuing from eeExpressType_ByteArray, and aliased as Double.
        /// </summary>
        eeExpressType_Double,

        // matrix
        eeMatrix_Storage = 0x8000,
        /// <summary>
        /// 0x8001. The matrix codes run from 0x8000 to 0x8004 and stay separate from
        /// SET_STORAGE_ROOT, which is the structure member 0x2180.
        /// </summary>
        eeMatrix_StorageBin,
        eeMatrix_Store,
        eeMatrix_StoreSignal,
        eeMatrix_Signal,

        // names the readers in vsmPanel.Dom and vsmPanel.Data use. Every member below either takes
        // the value of the eeExpress_* member it stands for, or starts an explicit block of new
        // codes, so nothing above shifts and no implicit run continues from an alias.

        /// <summary>
        /// The HMI page item type takes 0x101A, the first free code after
        /// eeExpress_PageItem_ShuffleView.
        /// </summary>
        PMD_PAGE_HMI = 0x101A,

        /// <summary>
        /// New containers from 0x1040, above the 0x1020 block that ends at 0x1037 (Layers).
        /// </summary>
        PanelScopeSelection = 0x1040,
        /// <summary>
        /// 0x1041, one past PanelScopeSelection.
        /// </summary>
        ALARM_STATE_INFO,    // colours of one alarm state; the Index is the AlarmState
        ecLblCatName,        // label category; the Index is the category's label index
        ASPI,                // page items associated with a filter
        SCat,                // storage catalogue of a storage list
        Element_DisplayShuffleView_TargetGroup,
        /// <summary>
        /// 0x1046. This block can grow up to 0x1DFF before it reaches eeExpress_NotificationDelete.
        /// </summary>
        Element_DisplayShuffleView_SourceGroupList,

        /// <summary>
        /// New structure members from 0x2200. The run above ends at eeExpress_Depreciate (0x21CC),
        /// so it can grow by 0x33 codes before it reaches this block.
        /// </summary>
        EX_BUTTON_FUNCTION = 0x2200,
        /// <summary>
        /// 0x2201, one past EX_BUTTON_FUNCTION.
        /// </summary>
        EX_TIELINESTATE,
        EX_HIDE_RSN,
        Icon,                // image identifier of a generic list cell
        ImageLayout,
        SPINPanelGFXType,
        SPINTimeoutAfter,
        Caption,
        ShowDigit,
        Timer1Color,
        Timer2Color,
        /// <summary>
        /// 0x220B. The alias moxaNotiMiPPwnZbud shares this code.
        /// </summary>
        RefTargetRsn,        // reference target of a visual link
        RsnList_LabelIndex,
        RsnList_LayerName,
        DisplayShuffleView_SignalGroup_Rsn,
        SET_POOL,
        LINKED_TIELINE,
        wdNotificatRSN,
        wdRSN,               // event of a recording
        BUTTON_RSN,
        ALM_FONT_SIZE,
        ATT_COUNT,
        /// <summary>
        /// 0x2216. It does not sit next to eeExpress_Preroll (0x214A), which evt_preroll aliases.
        /// New members appended here can run up to 0x3FFF before the flags.
        /// </summary>
        evt_postroll,

        /// <summary>
        /// New flags from 0x4040, above eeExpress_isOnline (0x4030).
        /// </summary>
        EX_OVERLAY_ASSIGNED = 0x4040,
        /// <summary>
        /// 0x4041. SPINShowHeader ends this block at 0x4043.
        /// </summary>
        RsnList_Fixed,
        Tabl_EnableFamilyColors,
        SPINShowHeader,

        // the same codes under the readers' names
        moxaNotiMiPPwnZbud = RefTargetRsn,
        /// <summary>
        /// Shares 0x220D with RsnList_LayerName.
        /// </summary>
        moxaNotiMiMwnSnameNiveau = RsnList_LayerName,

        // type identifiers
        Int = eeExpressType_Integer,
        Binary = eeExpressType_ByteArray,
        Double = eeExpressType_Double,
        Cfgcolor = eeExpressType_RGB,

        // panel
        PMD_BUTTON = eeExpress_Button,
        PMD_ELEMENT_LIST = eeExpress_Scope,
        PMD_PAGEITEMS = eeExpress_PageItems,
        PMD_CONFIG_GUID = eeExpress_ConfigurationGUID,
        /// <summary>
        /// The content code 0x2010. eeExpressType_Size (17) is still the type written beside it.
        /// </summary>
        PMD_SIZE = eeExpress_Size,
        PMD_NUMBER = eeExpress_Number,
        PMD_RECORDING = eeExpress_IsRecording,
        PMD_SELECT_STYLE = eeExpress_SelectionStyle,
        /// <summary>
        /// 0x21CA, the entry mode member.
        /// </summary>
        PMD_ENTRY_MODE = eeExpress_EntryMode,
        /// <summary>
        /// Each PMD_PAGE_* alias takes the code of its eeExpress_PageItem_* member, for example
        /// 0x1007 here and 0x1019 for PMD_PAGE_SHUFFLE_VIEW.
        /// </summary>
        PMD_PAGE_SCHEDULER = eeExpress_PageItem_Scheduler,
        PMD_PAGE_VIEW = eeExpress_PageItem_View,
        PMD_PAGE_VLINK = eeExpress_PageItem_VisualLink,
        PMD_PAGE_IMAGEMAP = eeExpress_PageItem_Map,
        PMD_PAGE_PEAKMETER = eeExpress_PageItem_PeakMeter,
        PMD_PAGE_ALARMS = eeExpress_PageItem_Alarms,
        PMD_PAGE_AUDIO_PLAYER = eeExpress_PageItem_MediaPlayer,
        PMD_PAGE_WEB_BROWSER = eeExpress_PageItem_Browser,
        PMD_PAGE_STORAGE_LIST = eeExpress_PageItem_Storage,
        PMD_PAGE_CLOCK = eeExpress_PageItem_Clock,
        PMD_PAGE_IMAGE = eeExpress_PageItem_Image,
        PMD_PAGE_EDIT_CONTROL = eeExpress_PageItem_EditControl,
        PMD_PAGE_TEXT = eeExpress_PageItem_Text,
        PMD_PAGE_SIGNAL_LIST = eeExpress_PageItem_SignalList,
        PMD_PAGE_FILTER = eeExpress_PageItem_Filter,
        PMD_PAGE_SHUFFLE_VIEW = eeExpress_PageItem_ShuffleView,

        // panel elements and scopes
        SPINPanel = eeExpress_Position,
        Element_PageItem_Position = eeExpress_Position,
        /// <summary>
        /// 0x2112. ColorBg, SET_BACKGROUND_COLOR, ALARM_BG_COLOR and the scheduling channel's
        /// background colour alias name this same code.
        /// </summary>
        SPINBkgrdColor = eeExpress_ColorBackground,
        /// <summary>
        /// 0x2111. ColorFg, SET_FOREGROUND_COLOR, ALARM_FG_COLOR and the scheduling channel's
        /// foreground colour alias share it.
        /// </summary>
        SPINLEDOffColor = eeExpress_ColorForeground,
        SPINScopeNumber = eeExpress_Number,
        SPINTargetID = eeExpress_SelectedTarget,
        SPINSourceID = eeExpress_SelectedSource,
        SPINConnectedSourceID = eeExpress_ConnectedSource,
        SPINComponentID = eeExpress_SelectedComponent,
        /// <summary>
        /// 0x21AB, which is distinct from SPINTargetID, the single selected target at 0x2109.
        /// </summary>
        PanelScopeTargetIDs = eeExpress_SelectedTargets,

        // buttons
        EX_GADGET = eeExpress_GadgetParameter,
        EX_BUTTON_INDEX = eeExpress_Index,
        EX_LABEL = eeExpress_Label,
        EX_VALUE_DV = eeExpress_ValueString,
        EX_SOURCELABEL = eeExpress_SourceLabel,
        EX_VALUE = eeExpress_Value,
        EX_ATTACHED = eeExpress_Attached,
        /// <summary>
        /// EX_PICTURE_TYPE is 0x210E and EX_PICTURE_RSN, on the next line, is 0x210F.
        /// </summary>
        EX_PICTURE_TYPE = eeExpress_Picture,
        EX_PICTURE_RSN = eeExpress_PictureIndex,
        EX_STYLE_STRING = eeExpress_Style,
        EX_ACTIVE_FGCOLOR = eeExpress_ActiveColorForeground,
        EX_ACTIVE_BGCOLOR = eeExpress_ActiveColorBackground,
        EX_VIEW_STATE_STRING = eeExpress_ViewState,
        EX_VISUAL_STYLE = eeExpress_VisualStyle,
        EX_COLOR_BLINK = eeExpress_ColorBlink,
        EX_ACTIVE_COLOR_BLINK = eeExpress_ActiveColorBlink,
        EX_IMAGE_FILE = eeExpress_Image,
        EX_REFERENCE_LABEL = eeExpress_ReferenceLabel,
        EX_MODIFIABLE_LABEL = eeExpress_ModifiableLabel,
        EX_BORDER_COLOR = eeExpress_ColorBorder,
        EX_OPACITY = eeExpress_OpacityNormal,
        EX_OPACITY_ACTIVE = eeExpress_OpacityActive,
        EX_L_TIME_ZONE_ID = eeExpress_Timezone,
        EX_STRETCH_MODE = eeExpress_StretchMode,
        EX_ANNO_INFO_LIST = eeExpress_Annotations,
        EX_L_SYNOPTIC = eeExpress_Layout,
        EX_L_SYNOPTIC_REF = eeExpress_LayoutRef,
        EX_L_SYNOPTIC_STRING = eeExpress_LayoutString,
        EX_L_SYNOPTIC_CONTENT = eeExpress_LayoutContent,
        EX_LOCK_OWNERS = eeExpress_LockOwner,
        /// <summary>
        /// 0x21B5, the same code as SPINPPMColorPPMBar.
        /// </summary>
        EX_L_LOW_COLOR = eeExpress_Low,
        EX_L_HIGH_COLOR = eeExpress_High,
        EX_INLINE = eeExpress_Inline,

        // gadgets
        ecSite_Gadget = eeExpress_GadgetParameter,
        /// <summary>
        /// The content code 0x2101, not one of the eeExpressType_* values.
        /// </summary>
        wdType = eeExpress_Type,
        wdCy = eeExpress_Value,
        wdCyDv = eeExpress_ValueString,
        wdTitle = eeExpress_Title,
        wdString = eeExpress_Values,
        wdFormat = eeExpress_Format,
        wdMin = eeExpress_Minimum,
        wdMax = eeExpress_Maximum,
        wdMinDv = eeExpress_MinimumString,
        wdMaxDv = eeExpress_MaximumString,
        wdFactor = eeExpress_Factor,
        /// <summary>
        /// 0x4000, the first flag code.
        /// </summary>
        wdRW = eeExpress_IsWriteable,
        wdIsCommand = eeExpress_IsCommand,
        wdHasDefault = eeExpress_IsDefaultable,
        wdIsOnline = eeExpress_isOnline,

        // page items
        RsnList_ViewRsn = eeExpress_ViewIdentifier,
        RsnList_ReadOnly = eeExpress_ReadOnly,
        RsnList_ConfirmationMode = eeExpress_ConfirmationMode,
        RsnList_ViewMode = eeExpress_ViewMode,
        RsnList_TargetLockMode = eeExpress_TargetLockMode,
        RsnList_SourceColumnPos = eeExpress_SourceColumn,
        RsnList_FilterRsn = eeExpress_Filter,
        RsnList_UseMode = eeExpress_UseMode,
        /// <summary>
        /// 0x1027, the same code as SIGNAL_ATTRIBUTE_LABELS.
        /// </summary>
        Lbls = eeExpress_Labels,
        Lbl = eeExpress_Label,
        /// <summary>
        /// 0x1037, the last code of the 0x1020 run; Lay is the structure member 0x2158.
        /// </summary>
        Lays = eeExpress_Layers,
        Lay = eeExpress_Layer,
        Pool_ShowPoolVertically = eeExpress_ShowPooling,
        Pool_ShowPoolNested = eeExpress_ExpandPooling,
        Pool_PoolEditable = eeExpress_EditPooling,
        TmpltMMD_TextFont = eeExpress_Font,
        PageItem = eeExpress_PageItem,
        ReadOnly = eeExpress_ReadOnly,
        AssociatedRSN = eeExpress_Attached,
        IsCommitButtonVisibility = eeExpress_ShowCommitButton,
        IsAttachmentNameVisibility = eeExpress_ShowAttachmentName,
        Http_InitialUrl = eeExpress_InitialURL,
        Http_BaseUrl = eeExpress_BaseURL,
        Http_ShowUrl = eeExpress_ShowURL,
        Http_UrlEditable = eeExpress_EditURL,
        Http_ShowNavigationButtons = eeExpress_ShowNavigation,
        CfgMMD_FolderCreation = eeExpress_AllowFolderCreate,
        CfgMMD_FolderRenaming = eeExpress_AllowFolderRename,
        CfgMMD_FolderRemoval = eeExpress_AllowFolderRemove,
        CfgMMD_DiscCreation = eeExpress_AllowDiscCreate,
        CfgMMD_DiscRenaming = eeExpress_AllowDiscRename,
        CfgMMD_DiscRemoval = eeExpress_AllowDiscRemove,
        CfgMMD_LoadAllowed = eeExpress_AllowLoad,
        CfgMMD_StoreAllowed = eeExpress_AllowStore,
        CfgMMD_UserConfirm = eeExpress_Ask,
        SchedulerChannels = eeExpress_Channels,
        SPINChannelRsn = eeExpress_Channel,
        /// <summary>
        /// 0x2113, also named EX_VIEW_STATE_STRING.
        /// </summary>
        SPINViewstateString = eeExpress_ViewState,
        SPINSchedulerRowOffset = eeExpress_StartRow,
        SPINSchedulerNumRows = eeExpress_RowCount,
        SPINSchedulerRowHeight = eeExpress_RowHeight,
        SPINViewType = eeExpress_ViewType,
        SPINIsReadOnly = eeExpress_ReadOnly,

        // alarms page item
        AlarmColumn = eeExpress_Columns,
        AlarmEntries = eeExpress_Alarms,
        /// <summary>
        /// 0x1025. BOUND_SIGNAL_ENTRY, VIEW_SIG_ENTRY and moxaNotiMi share it.
        /// </summary>
        AlarmEntry = eeExpress_Entry,
        AlarmId = eeExpress_Alarm,
        IsExpandable = eeExpress_ExpandingAlarms,
        AlarmButtonLeftClick = eeExpress_EnableAlarmButtonLeftClick,
        UserInfoOnButtons = eeExpress_ShowUserInfoOnButtons,

        // clock page item: the parts of the clock name the colours in its Colors container
        TimeZoneID = eeExpress_Timezone,
        /// <summary>
        /// Background, Border, TextColor and BackColor take the codes of Hours through Digits,
        /// 0x2187 to 0x218A in order.
        /// </summary>
        Background = eeExpress_Hours,
        Border = eeExpress_Minutes,
        TextColor = eeExpress_Seconds,
        BackColor = eeExpress_Digits,
        Timer1 = eeExpress_Timer1,
        Timer2 = eeExpress_Timer2,
        DisplayDate = eeExpress_Date,
        DisplayTime = eeExpress_Time,
        Colors = eeExpress_Colors,
        /// <summary>
        /// 0x2190, the code of eeExpress_Ticks.
        /// </summary>
        SplitColor = eeExpress_Ticks,
        IsVisible = eeExpress_Visible,
        /// <summary>
        /// 0x2118, shared with wdFormat and TIMER_FORMAT.
        /// </summary>
        NumberFormat = eeExpress_Format,

        // peak meter page item
        SPINPPMLeftGadget = eeExpress_Left,
        SPINPPMRightGadget = eeExpress_Right,
        SPINPPMCorrelationGadget = eeExpress_Correlation,
        SPINPPMLeftAlarmGadget = eeExpress_AlarmLeft,
        SPINPPMRightAlarmGadget = eeExpress_AlarmRight,
        SPINPPMCorrelationAlarmGadget = eeExpress_AlarmCorrelation,
        /// <summary>
        /// 0x217B, the offset member.
        /// </summary>
        SPINDBOffset = eeExpress_Offset,
        SPinPPMHoldTime = eeExpress_Hold,
        SPinPPMFallRate = eeExpress_Decay,
        SPinPPMColorThresholdLower = eeExpress_LowThreshold,
        SPinPPMColorThresholdUpper = eeExpress_HighThreshold,
        SPINPPMColorPPMBar = eeExpress_Low,
        SPINPPMColorBottom = eeExpress_Middle,
        SPINPPMColorTop = eeExpress_High,
        SPINPPMColorPeakLED = eeExpress_Peak,
        /// <summary>
        /// 0x2157, the segments member.
        /// </summary>
        SPINPanelPeakScale = eeExpress_Segments,
        SPINPanelStereoScale = eeExpress_Stereo,
        SPINFontSizeCaption = eeExpress_CaptionSize,
        SPINFontSizeThinTick = eeExpress_TickmarksThinSize,
        SPINFontSizeThickTick = eeExpress_TickmarksThickSize,
        SPINFontSizeScaleLabel = eeExpress_LabelsSize,
        SPINFontSizeHeaderFooter = eeExpress_HeadFootSize,

        // shuffle view page item and generic list cells
        DisplayShuffleView_SignalGroup_Name = eeExpress_Name,
        DisplayShuffleView_SignalGroup_SignalPath_List = eeExpress_Signals,
        /// <summary>
        /// 0x21C0. The other SignalPath_* aliases follow the signal members up to 0x21C4.
        /// </summary>
        SignalPath_Identifier = eeExpress_SignalId,
        SignalPath_Label = eeExpress_SignalLabel,
        SignalPath_Origin_State = eeExpress_SignalState,
        SignalPath_Origin_Group = eeExpress_SignalSourceRsn,
        SignalPath_Origin_Identifier = eeExpress_SignalSourceId,
        ColorFg = eeExpress_ColorForeground,
        ColorBg = eeExpress_ColorBackground,
        /// <summary>
        /// 0x211D, shared with wdNodeText.
        /// </summary>
        Text = eeExpress_Text,

        // signals and families
        SIGNAL = eeExpress_Signal,
        SET_NAME = eeExpress_Name,
        SET_LABEL = eeExpress_Label,
        SET_USER_LABEL = eeExpress_LabelUser,
        SET_DEFAULT_LABEL = eeExpress_LabelDefault,
        SET_SOURCE_EFFECTIVE = eeExpress_SourceEffective,
        SET_SOURCE_PHYSICAL = eeExpress_SourcePhysical,
        SET_SOURCE_VIRTUAL = eeExpress_SourceVirtual,
        SET_SOURCE_PRIMARY = eeExpress_SourcePrimary,
        SET_SOURCE_PRIMARY_WITH_INTERNAL = eeExpress_SourcePrimaryWithInternal,
        SET_TALLY_ON_TARGET = eeExpress_TallyOnTarget,
        SET_TALLY_ON_SOURCE = eeExpress_TallyOnSource,
        SET_SOURCE_LAYER = eeExpress_SourceLayer,
        SET_TARGET_LAYER = eeExpress_TargetLayer,
        SET_VIRTUAL = eeExpress_IsVirtual,
        SET_TIELINE = eeExpress_IsTieline,
        SET_SWITCH_1X1_REVERTED = eeExpress_IsReverted1x1,
        SET_SWITCH_1X1_REVERTED_SOURCE = eeExpress_IsReverted1x1_Source,
        SET_SWITCH_1X1_REVERTED_TARGET = eeExpress_IsReverted1x1_Target,
        SET_BLIND_SOURCE = eeExpress_IsBlindSource,
        SET_DEFAULT_BLIND_SOURCE = eeExpress_DefaultBlindSource,
        SET_TARGET_LOCKED = eeExpress_Locked,
        SET_INTERNAL_SIGNAL_TYPE = eeExpress_InternalSignalType,
        SET_NO_LOOPBACK = eeExpress_NoLoopback,
        SIGNAL_ATTRIBUTE_LABELS = eeExpress_Labels,
        SIGNAL_FAMILY = eeExpress_Family,
        SIGNAL_ATTRIBUTE_BOUND_TARGET = eeExpress_BoundTargetSignals,
        SIGNAL_ATTRIBUTE_BOUND_SOURCE = eeExpress_BoundSourceSignals,
        SIGNAL_ATTRIBUTE_TIELINE_LINKS = eeExpress_TielineLinks,
        BOUND_SIGNAL_ENTRY = eeExpress_Entry,
        /// <summary>
        /// 0x1021, shared with moxaNotiMiMwnSendeempfRsn and wdLayTarRegPQN.
        /// </summary>
        BOUND_SIGNAL_ENTRY_TARGET_RSN = eeExpress_Target,
        BOUND_SIGNAL_ENTRY_SOURCE_RSN = eeExpress_Source,
        SET_FAMILY_NICK = eeExpress_Nick,
        SET_FOREGROUND_COLOR = eeExpress_ColorForeground,
        SET_BACKGROUND_COLOR = eeExpress_ColorBackground,

        // views and visual links
        VIEW_TRG_SIGS = eeExpress_Targets,
        VIEW_SRC_SIGS = eeExpress_Sources,
        VIEW_SIG_ENTRY = eeExpress_Entry,
        SIG_SIGNAL_RSN = eeExpress_Signal,
        /// <summary>
        /// 0x1029, the same as SIGNAL_ATTRIBUTE_BOUND_TARGET; moxaNono matches the bound source
        /// code 0x102A.
        /// </summary>
        moxaNoti = eeExpress_BoundTargetSignals,
        moxaNono = eeExpress_BoundSourceSignals,
        moxaNotiMi = eeExpress_Entry,
        moxaNotiMiMwnSendeempfRsn = eeExpress_Target,
        moxaNotiMiMwnAvRsn = eeExpress_Source,
        /// <summary>
        /// 0x2013 here and 0x2014 for moxaNotiMiV on the next line.
        /// </summary>
        moxaNotiMiP = eeExpress_PathPhysical,
        moxaNotiMiV = eeExpress_PathVirtual,
        moxaNotiMiMw = eeExpress_Signal,

        // alarms
        ALARM = eeExpress_Alarm,
        ALARM_STACK = eeExpress_AlarmStack,
        /// <summary>
        /// 0x2164, also named AlarmEntries.
        /// </summary>
        ALARM_STACK_ALARMS = eeExpress_Alarms,
        ALARM_STACK_SHOW_ALARM_NAME = eeExpress_ShowAlarmNames,
        NAME = eeExpress_Name,
        NICKNAME = eeExpress_Nick,
        PRIORITY = eeExpress_Priority,
        /// <summary>
        /// 0x214D, shared with SPINViewType.
        /// </summary>
        VIEW_TYPE = eeExpress_ViewType,
        LOG_SIGNALED = eeExpress_LogSignaled,
        LOG_IDLE = eeExpress_LogIdle,
        LOG_INSTRUCTIONS = eeExpress_LogInstructions,
        IS_ACKNOWLEDGE_REQUIRED = eeExpress_AcknowledgeRequired,
        SHOW_ACKNOWLEDGED = eeExpress_ShowAcknowledged,
        ALARM_IS_NUISANCE = eeExpress_Nuisance,
        ALARM_IS_NUISANCE_ENABLED = eeExpress_EnableNuisance,
        VOICE_MESSAGE = eeExpress_VoiceMessage,
        ALARM_FG_COLOR = eeExpress_ColorForeground,
        ALARM_BG_COLOR = eeExpress_ColorBackground,
        ALARM_BLINK_FG_COLOR = eeExpress_ColorForegroundBlink,
        ALARM_BLINK_BG_COLOR = eeExpress_ColorBackgroundBlink,

        // reports, layer pools, label categories, resources, recordings
        wdBegin = eeExpress_Begin,
        wdEnd = eeExpress_End,
        /// <summary>
        /// 0x2167, shared with evt_trigger_set.
        /// </summary>
        wdObjGuid = eeExpress_Trigger,
        wdAcknowledged = eeExpress_Acknowledged,
        wdInProcess = eeExpress_Processing,
        wdProcessed = eeExpress_Processed,
        wdAcknowledgedBy = eeExpress_AcknowledgedBy,
        wdProcessedBy = eeExpress_ProcessedBy,
        wdName = eeExpress_Name,
        wdRepOrigin = eeExpress_Origin,
        /// <summary>
        /// 0x2169, the same value as LOG_SIGNALED.
        /// </summary>
        wdFlashMessage = eeExpress_LogSignaled,
        wdInstructions = eeExpress_LogInstructions,
        wdTypeString = eeExpress_TypeString,
        wdRepComment = eeExpress_Comment,
        /// <summary>
        /// 0x1036, the code just before eeExpress_Layers.
        /// </summary>
        wdLayPool = eeExpress_LayerInfoPoolHandle,
        wdLayTarRegPQN = eeExpress_Target,
        wdLayTarRegLabel = eeExpress_TargetLabel,
        wdLayOrgRegPQN = eeExpress_Source,
        wdLayOrgRegLabel = eeExpress_SourceLabel,
        wdSignalPoolName = eeExpress_SignalPoolName,
        wdNodeText = eeExpress_Text,
        wdTime = eeExpress_Timestamp,
        /// <summary>
        /// 0x2197, the resource identifier member.
        /// </summary>
        wdLocalRSN = eeExpress_ResourceIdentifier,
        /// <summary>
        /// 0x2141, shared with BIN_RSN, and distinct from eeMatrix_StorageBin at 0x8001.
        /// </summary>
        wdMeasRecordingbinRSN = eeExpress_RecordingBin,
        /// <summary>
        /// 0x2142, the same value as the State alias.
        /// </summary>
        wdRecState = eeExpress_State,
        wdMeasMode = eeExpress_Mode,

        // commands and storage
        ID = eeExpress_CreationIdentifier,
        BIN_RSN = eeExpress_RecordingBin,
        DIALOG_OPEN_CMD = eeExpress_CommandDialogOpen,
        /// <summary>
        /// 0x2180. The storage folder, disc and stored-at aliases follow at 0x2181 to 0x2183.
        /// </summary>
        SET_STORAGE_ROOT = eeExpress_StorageBin,
        SET_STORAGE_FOLDER_TREE = eeExpress_StorageFolder,
        SET_STORAGE_DISC_TREE = eeExpress_StorageDisc,
        SET_STORAGE_STORE_TIME = eeExpress_StoredAt,
        SET_STORAGE_EMPTY = eeExpress_Empty,
        SET_STORAGE_DISC_STORABLE = eeExpress_Storable,
        /// <summary>
        /// 0x2017, shared with evt_actions. SET_STORAGE_ACTION, Action and evt_action all equal
        /// 0x2018.
        /// </summary>
        SET_STORAGE_ACTIONS = eeExpress_Actions,
        SET_STORAGE_ACTION = eeExpress_Action,

        // timers
        TIMER_TIMER = eeExpress_Timer,
        TIMER_IS_CLOCK_SYNC = eeExpress_IsClockSync,
        TIMER_IS_DOWN_COUNTER = eeExpress_IsDownCounter,
        TIMER_IS_UP_COUNTER = eeExpress_IsUpCounter,
        /// <summary>
        /// 0x2150, one code before TIMER_BASE.
        /// </summary>
        TIMER_REFERENCE = eeExpress_TimerReference,
        TIMER_BASE = eeExpress_TimerBase,
        TIMER_FORMAT = eeExpress_Format,
        TIMER_BLINK_AT = eeExpress_BlinkAt,
        TIMER_ALIGNMENT = eeExpress_Alignment,

        // schedule
        Event = eeExpress_ScheduledEvent,
        /// <summary>
        /// 0x102F, the scheduling channel container. evt_channel names a different code, the
        /// structure member 0x213F.
        /// </summary>
        Channel = eeExpress_SchedulingChannel,
        Action = eeExpress_Action,
        State = eeExpress_State,
        Annotations = eeExpress_Annotations,
        evt_name = eeExpress_Name,
        evt_short_name = eeExpress_Nick,
        evt_comment = eeExpress_Comment,
        evt_channel = eeExpress_Channel,
        evt_channels = eeExpress_Channels,
        /// <summary>
        /// 0x214A. evt_postroll lives in the new block at 0x2216.
        /// </summary>
        evt_preroll = eeExpress_Preroll,
        evt_begin_action = eeExpress_BeginAction,
        evt_end_action = eeExpress_EndAction,
        evt_release_action = eeExpress_ReleaseAction,
        evt_conflict_action = eeExpress_ConflictAction,
        evt_tools_active = eeExpress_ActiveTools,
        evt_creation_id = eeExpress_CreationIdentifier,
        evt_system_nick = eeExpress_SysNick,
        evt_trigger_set = eeExpress_Trigger,
        evt_occurrences = eeExpress_Occurrences,
        evt_exclusions = eeExpress_Exclusions,
        /// <summary>
        /// 0x102C, the single occurrence container. evt_occurrences is the separate list code
        /// 0x2015.
        /// </summary>
        evt_occurrence = eeExpress_ScheduledOccurrence,
        evt_actions = eeExpress_Actions,
        evt_action = eeExpress_Action,
        evt_modified_nodes = eeExpress_ModifiedNodes,
        evt_modified_node = eeExpress_ModifiedNode,
        evt_original_begin = eeExpress_OriginalBegin,
        evt_modified_begin = eeExpress_ModifiedBegin,
        evt_modified_end = eeExpress_ModifiedEnd,
        evt_is_disabled = eeExpress_Disabled,
        automation_identifier = eeExpress_AutomationIdentifier,
        is_automation_acknowledged = eeExpress_IsAcknowledged,
        /// <summary>
        /// 0x2162, shared with PRIORITY.
        /// </summary>
        automation_priority = eeExpress_Priority,
        shared_series_identifier = eeExpress_SeriesIdentifier,
        /// <summary>
        /// 0x402A, the same flag as SET_TARGET_LOCKED.
        /// </summary>
        is_locked = eeExpress_Locked,
        oid_DatabaseView_ScheduledOccurrence_Start = eeExpress_Begin,
        oid_DatabaseView_ScheduledOccurrence_End = eeExpress_End,
        oid_DatabaseView_ScheduledOccurrence_Final = eeExpress_Final,
        oid_DatabaseView_ScheduledOccurrence_Interval = eeExpress_Interval,
        /// <summary>
        /// 0x2139, the repeat mode member.
        /// </summary>
        oid_DatabaseView_ScheduledOccurrence_RepeatMode = eeExpress_RepeatMode,
        oid_DatabaseView_ScheduledOccurrence_Repeats = eeExpress_Repeats,
        oid_DatabaseView_ScheduledOccurrence_DayOfMonthMask = eeExpress_DayOfMonthMask,
        oid_DatabaseView_ScheduledOccurrence_DayOfWeekMask = eeExpress_DayOfWeekMask,
        oid_DatabaseView_ScheduledOccurrence_MonthMask = eeExpress_MonthMask,
        oid_DatabaseView_Channel_Name = eeExpress_Name,
        oid_DatabaseView_Channel_Comment = eeExpress_Comment,
        string_DatabaseView_SchedulingChannel_Nick = eeExpress_Nick,
        uint32_DatabaseView_SchedulingChannel_ForegroundColor = eeExpress_ColorForeground,
        uint32_DatabaseView_SchedulingChannel_BackgroundColor = eeExpress_ColorBackground,
        /// <summary>
        /// 0x219D, shared with Annotations and EX_ANNO_INFO_LIST.
        /// </summary>
        uint32_DatabaseView_SchedulingChannel_PermittedAnnotations = eeExpress_Annotations,
        int32_DatabaseView_SchedulingChannel_ChannelType = eeExpress_ChannelType,
        /// <summary>
        /// 0x21A1. This is the last member. A member appended after it needs a comma and an
        /// explicit value, because an implicit one would continue from 0x21A1 into the structure
        /// member range.
        /// </summary>
        int32_DatabaseView_SchedulingChannel_ExternalAccess = eeExpress_ExternalIdentifier
    }
}
