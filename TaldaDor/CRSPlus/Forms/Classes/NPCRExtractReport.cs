/*
 * Holds one DataTable of report rows; the empty constructor leaves ReportData null until assigned.
 */
using System.Data;

using TaldaDor.CRSPlus.Classes;
using TaldaDor.Database;
using TaldaDor.Entity;


namespace TaldaDor.CRSPlus.Forms.Classes
{
    public class NPCRExtractReport
    {
        public NPCRExtractReport()
        { }

        public DataTable ReportData { get; set; }
    }
}
