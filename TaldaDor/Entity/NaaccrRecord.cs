using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaldaDor.Entity
{
    /// <summary>
    /// The items of one record, keyed by item number. Each record makes its own items from the
    /// layout, so records built from one layout do not share values. The record length names the
    /// record type the items are meant for; the items are the same for every length.
    /// </summary>
    public class NaaccrRecord : IEnumerable<KeyValuePair<int, NaaccrItem>>
    {
        public NaaccrRecord(Dictionary<int, NAACCRDictionaryItem> layout, NAACCRRecordLength length)
        {
            NAACCRItems = new Dictionary<int, NaaccrItem>();
            foreach (KeyValuePair<int, NAACCRDictionaryItem> e in layout)
            {
                NAACCRItems.Add(e.Key, new NaaccrItem
                {
                    ItemNumber = e.Value.ItemNumber,
                    ItemShortName = e.Value.ItemShortName,
                    ItemValue = e.Value.ItemValue ?? string.Empty,
                    ItemPatientTable = e.Value.ItemPatientTable,
                    ItemMedicalTable = e.Value.ItemMedicalTable,
                    ItemAbstractTable = e.Value.ItemAbstractTable
                });
            }
        }

        public Dictionary<int, NaaccrItem> NAACCRItems { get; private set; }

        /// <summary>
        /// The item whose short name matches, ignoring case; null when there is none.
        /// </summary>
        public NaaccrItem GetItemByName(string ShortName)
        {
            return NAACCRItems.Values.FirstOrDefault(i => string.Equals(i.ItemShortName, ShortName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<KeyValuePair<int, NaaccrItem>> GetEnumerator()
        {
            return NAACCRItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
