/*
 * Text table built from a header row and a row template. Setup fills the header, AddRow clones the
 * template for each row, and ClearAllRows destroys every clone. Only created rows are tracked, so
 * clearing leaves the header and template in place.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obletro.UI
{
    public class SimpleTable : MonoBehaviour
    {
        [SerializeField] private SimpleRow simpleHeaderRow;
        [SerializeField] private SimpleRow simpleRow;

        private readonly List<SimpleRow> createdRows = new();

        private void Awake()
        {
            // The template stays hidden so only clones are visible; AddRow activates each clone.
            simpleRow.gameObject.SetActive(false);
        }

        public void Setup(params string[] headers)
        {
            simpleHeaderRow.Setup(headers);
        }

        public SimpleRow AddRow(params string[] values)
        {
            SimpleRow row = Instantiate(simpleRow, transform);
            row.gameObject.SetActive(true);
            row.Setup(values);
            createdRows.Add(row);
            // The row is returned so callers can reach components inside it, such as a button.
            return row;
        }

        public void ClearAllRows()
        {
            foreach (SimpleRow row in createdRows)
            {
                Destroy(row.gameObject);
            }

            createdRows.Clear();
        }
    }
}
