namespace TaldaDor.Entity
{
    /// <summary>
    /// Record lengths of the NAACCR record types.
    /// </summary>
    public enum NAACCRRecordLength
    {
        Incidence = 3339,
        Confidential = 5564,
        Abstract = 22824
    }
}
