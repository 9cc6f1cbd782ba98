namespace TaldaDor.Entity
{
    /// <summary>
    /// One item of a record, with its value and the tables that store it.
    /// </summary>
    public class NaaccrItem
    {
        public int ItemNumber { get; set; }
        public string ItemShortName { get; set; }
        public string ItemValue { get; set; }
        public short ItemPatientTable { get; set; }
        public short ItemMedicalTable { get; set; }
        public short ItemAbstractTable { get; set; }
    }
}
