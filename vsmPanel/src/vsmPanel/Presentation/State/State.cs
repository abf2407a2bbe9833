/*
 * Connection state enum plus an interface reporting whether the user is active.
 */
namespace vsmPanel.Presentation.State {
    public enum ConnectionState {
        Disconnected,
        Connected,
    }

    public interface IUserActiveProvider {
        bool IsUserActive { get; }
    }
}
