namespace vsmPanel.Services
{
    /// <summary>
    /// Values match the byte in a state frame received from the peripheral.
    /// </summary>
    public enum PeripheralsState : int
    {
        Off = 0,
        Standby = 1,
        On = 2,

        /// <summary>
        /// The state in which the panel's core takes input from the peripheral: the same byte as
        /// On, the only state in which the driver passes messages on.
        /// </summary>
        CoreReady = On
    }
}
