/*
 * Defines the incident-extraction include options, each with a fixed integer value that does not
 * follow declaration order.
 */
namespace TaldaDor.Constants {
    public enum IncidentExtractIncludeOption {
        NoUnknowYear = 0,
        NoUnknownMonth = 4,
        NoUnknownDay = 6,
        NoUnknowns = 8,
        /// <summary>
        /// The numbers interleave across the two groups, so changing one changes which member an
        /// integer casts to.
        /// </summary>
        NoDate = 1,
        Year = 2,
        MonthAndYear = 5,
        Dated = 7,
        Dated_Year = 9,
        Dated_MonthYear = 10
    }
}
