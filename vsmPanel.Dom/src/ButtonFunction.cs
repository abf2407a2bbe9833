/*
 * Enumerates the functions a panel button can carry, each with a fixed numeric code: Invalid is 0,
 * the named functions fill the block 32798 to 32836, and Timer stands apart at 32842.
 */
namespace vsmPanel.Dom
{
  public enum ButtonFunction
  {
    Invalid = 0,

    Set = 32798,
    Select = 32799,
    Blank = 32800,
    ViewTarget = 32801,
    ViewSource = 32802,
    Enter = 32803,
    Esc = 32804,
    Layer = 32805,
    Shift = 32806,
    SignalSource = 32807,
    SignalTarget = 32808,
    Take = 32809,
    Family = 32810,
    MoreFamily = 32811,
    Next = 32812,
    FamilySignalSource = 32813,
    Main = 32814,
    Group = 32815,
    Previous = 32816,
    BackToSource = 32817,
    BackToTarget = 32818,
    LayerDisplay = 32819,
    Control = 32820,
    SignalSourceOfTarget = 32821,
    ConsoleLink = 32822,
    TargetLock = 32823,
    DynamicBlack = 32824,
    TargetOfSource = 32825,
    SignalSourceReference = 32826,
    SignalTargetReference = 32827,
    Generic = 32828,
    Enable = 32829,
    eeObsolete_LayerOnce = 32830,
    SignalPreview = 32831,
    TargetToTarget = 32832,
    AssignNode = 32833,
    AssignTally = 32834,
    Mimic = 32835,
    InsertSignal = 32836,
    Timer = 32842,

    /// <summary>
    /// Having no explicit values, __next becomes 32843 and Last 32844, one above Timer each in
    /// turn; adding a member after Timer moves both.
    /// </summary>
    __next,
    Last,
  }
}
