/*
 * Holds a filter term and a flag for whether matching it is case sensitive.
 */
namespace vsmPanel.Data;

public class FilterContext
{
    public FilterContext(string filterTerm, bool caseSensitive)
    {
        FilterTerm = filterTerm;
        CaseSensitive = caseSensitive;
    }
    public string FilterTerm { get; set; }
    public bool CaseSensitive { get; set; }
}
