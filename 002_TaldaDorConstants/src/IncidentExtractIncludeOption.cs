namespace TaldaDor.Constants {
    /// <summary>
    /// Values are spaced, not sequential; higher values demand more known date parts.
    /// </summary>
    public enum IncidentExtractIncludeOption {
        NoUnknowYear = 0,
        NoUnknownMonth = 4,
        NoUnknownDay = 6,
        NoUnknowns = 8
    }
}
