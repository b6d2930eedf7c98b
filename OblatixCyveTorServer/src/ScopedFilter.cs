/// <summary>
/// Pairs a license request scope with filter options; instances compare by value.
/// </summary>
internal record ScopedFilter(LicenseRequest Scope, FilterOptions Options)
{
    /// <summary>
    /// Created once at type initialization and shared by all callers.
    /// </summary>
    public static readonly ScopedFilter Default = new(LicenseRequest.rzo,
        new FilterOptions(false, null, IntConstants.xsy(6), (string?)null));
}
