namespace vsmPanel.Presentation.Controls
{
    /// <summary>
    /// Sends generic list actions to the server.
    /// </summary>
    public interface IServerGenericList
    {
        /// <summary>
        /// Non-blocking: guaranteed to return
        /// </summary>
        void Send(GenericListActionMessage message);
    }
}
