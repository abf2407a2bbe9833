/*
 * Two implicit values: Occurrence is 0 and Exclusion is 1.
 */
namespace vsmPanel.Data;

public enum OccurrenceType
{
    Occurrence,
    Exclusion,
}
