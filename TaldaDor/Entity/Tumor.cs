/*
 * Holds a tumor's medical reference ID, sequence counter and new-tumor flag.
 */
namespace TaldaDor.Entity
{
    public class Tumor
    {
        public int MedrefID { get; set; }
        public int SeqCntr { get; set; }
        public bool NewTumor { get; set; }
    }
}
