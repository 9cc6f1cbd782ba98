namespace TaldaDor.Entity
{
    /// <summary>
    /// One item of the record layout, as read from the current control table.
    /// </summary>
    public class NAACCRDictionaryItem
    {
        public short ItemNumber { get; set; }
        public short ItemStart { get; set; }
        public short ItemLength { get; set; }
        public short ItemPatientTable { get; set; }
        public short ItemMedicalTable { get; set; }
        public short ItemAbstractTable { get; set; }
        public int ItemDisplaySequence { get; set; }
        public bool ItemProtected { get; set; }
        public bool ItemInvisible { get; set; }
        public string ItemShortName { get; set; }
        public string ItemLongName { get; set; }
        public string ItemPromptType { get; set; }
        public string ItemPromptValue { get; set; }
        public string ItemDefault { get; set; }
        public string ItemUserPrompt { get; set; }
        public string ItemValue { get; set; }
        public string ItemSection { get; set; }
        /// <summary>
        /// "Y" when the item is right-justified and zero-filled.
        /// </summary>
        public string ItemJustification { get; set; }
    }
}
