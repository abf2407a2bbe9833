namespace vsmPanel.Dom
{
  /// <summary>
  /// Picture formats a panel can use. Lbp has code 0; Depth2_64x32 is the 64x32 picture of the
  /// server's picture message; None names no format (PanelPicture then needs 64x32 at 1 bit per pixel).
  /// </summary>
  public enum PanelPictureFormat
  {
    Lbp = 0,
    Depth2_64x32,
    None,
  }
}
