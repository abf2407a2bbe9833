/*
 * Two distinct channel values; every other name here equals Scheduling (0).
 */
namespace vsmPanel.Data;

public enum ChannelType
{
    Scheduling = 0,
    Reporting = 1,
    Normal = Scheduling,
    Editorial = Scheduling,
    Automation = Scheduling,
    Event = Scheduling
}
