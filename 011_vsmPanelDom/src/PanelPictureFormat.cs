namespace vsmPanel.Dom
{
  /// <summary>
  /// Picture formats a panel can use. Lbp is the only one, with code 0.
  /// </summary>
  public enum PanelPictureFormat
  {
    Lbp = 0,
  }
}
