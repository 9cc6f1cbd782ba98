/*
 * Holds how one item is shown: its number, display order, flags, name and section.
 */
namespace TaldaDor.Entity
{
    public class ItemDisplay
    {
        public int NAACCRItemNo { get; set; }
        public int DisplaySequence { get; set; }
        public bool Protected { get; set; }
        public bool Visible { get; set; }
        public string Friendlyname { get; set; }
        public string SectionHeader { get; set; }
    }
}
