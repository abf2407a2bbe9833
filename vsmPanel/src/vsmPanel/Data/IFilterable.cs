namespace vsmPanel.Data
{
    /// <summary>
    /// Filterable implementor will override a non-empty sublist with a sub-list of the same nature,
    /// sorted according to the ordering parameter, limited to the specified number of entries and filtered
    /// according to the given criteria.
    /// </summary>
    public interface IFilterable
    {
        /// <summary>
        /// Sets the filter criteria to the specified value and refreshes the impacted filter results.
        /// </summary>
        /// <param name="context">Additional context for the filter operation</param>
        void ApplyFilter(FilterContext context);

        /// <summary>
        /// Returns the current filter context.
        /// </summary>
        FilterContext CurrentFilter
        {
            get;
        }
        
        /// <summary>
        /// Resets the filter conditions to zero / none / all and returns the sublist
        /// to the full list of its original content. An affected observable collection would
        /// then refresh its content.
        /// </summary>
        void RemoveFilter();

        /// <summary>
        /// Presumably a sequence number of the current filter state; it is read only.
        /// </summary>
        ulong FilterRsn
        {
            get;
        }
    }
}
