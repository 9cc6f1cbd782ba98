/*
 * Describes one header item: label and value text, each with its own Font, placed at integer X and
 * Y coordinates.
 */
using System.Drawing;

namespace TaldaDor.CRSPlus.Forms.Classes
{
    public class ReportHeaderElement
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public Font LabelFont { get; set; }
        public Font ValueFont { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
