/*
 * Shares process-wide static state: database, NAACCR item dictionary, string parameters, current
 * user and lookups DataSet; none has an initializer, so each is null until assigned.
 */
using System.Collections.Generic;
using System.Data;

using TaldaDor.Database;
using TaldaDor.Entity;


namespace TaldaDor.CRSPlus.Classes
{
    public class Global
    {
        public static RegistryData db { get; set; }
        public static Dictionary<int, NAACCRDictionaryItem> NAACCRDictionary { get; set; }
        public static Dictionary<string, string> app_parameters { get; set; }
        public static CRSUser CurrentUser { get; set; }
        public static DataSet LookupsDataset { get; set; }
    }
}
