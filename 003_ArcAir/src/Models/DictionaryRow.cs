/*
 * Describes one spreadsheet row of two cells for the OpenXML SDK, pairing each cell's text with a
 * CellValues type that sets the data type the cell is written with.
 */
using DocumentFormat.OpenXml.Spreadsheet;

namespace ArcAir.Models
{
    public class DictionaryRow
    {
        #region Konstruktoren

        /// <summary>
        /// Sets nothing, so callers must assign each cell value and its matching type before the
        /// row is used.
        /// </summary>
        public DictionaryRow() { }

        #endregion

        #region Public Methoden

        public string Cell1Value
        {
            get => cell1Value;
            set => cell1Value = value;
        }

        public string Cell2Value
        {
            get => cell2Value;
            set => cell2Value = value;
        }

        public CellValues Cell1Type
        {
            get => cell1Type;
            set => cell1Type = value;
        }

        public CellValues Cell2Type
        {
            get => cell2Type;
            set => cell2Type = value;
        }
        #endregion

        #region Membervariablen

        private string cell1Value;
        private string cell2Value;
        private CellValues cell1Type;
        private CellValues cell2Type;

        #endregion
    }
}
