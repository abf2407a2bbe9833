namespace vsmPanel.Services
{
    /// <summary>
    /// Values match the byte in a state frame received from the peripheral.
    /// </summary>
    public enum PeripheralsState : int
    {
        Off = 0,
        Standby = 1,
        On = 2
    }
}
