//Replacement of the ExtremeML library, made for xml2xlsx on DocumentFormat.OpenXml: only the members that xml2xlsx calls.
namespace ExtremeML.Spreadsheet.Address
{
    public class GridReference
    {
        //Zero-based: (0, 0) is cell A1
        public GridReference(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }
        public int ColumnIndex { get; }

        //Cell name such as C2
        public override string ToString()
        {
            string column = string.Empty;
            for (int index = ColumnIndex + 1; index > 0; index = (index - 1) / 26)
            {
                column = (char)('A' + (index - 1) % 26) + column;
            }

            return column + (RowIndex + 1);
        }
    }
}
