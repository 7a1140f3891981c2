//Replacement of the ExtremeML library, made for xml2xlsx on DocumentFormat.OpenXml: only the members that xml2xlsx calls.
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExtremeML.Spreadsheet.Address;

namespace ExtremeML.Packaging
{
    public class WorksheetWrapper
    {
        private readonly WorksheetPart worksheetPart;

        //Cells by row and column, kept in ascending order as the file needs them
        private readonly SortedDictionary<int, SortedDictionary<int, Cell>> rows;

        internal WorksheetWrapper(WorksheetPart worksheetPart)
        {
            this.worksheetPart = worksheetPart;
            rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();
        }

        public void SetCellValue(GridReference reference, string value)
        {
            SetCell(reference, new Cell(new InlineString(new Text(value))) { DataType = CellValues.InlineString });
        }

        public void SetCellValue(GridReference reference, double value)
        {
            SetCell(reference, new Cell(new CellValue(value)) { DataType = CellValues.Number });
        }

        private void SetCell(GridReference reference, Cell cell)
        {
            SortedDictionary<int, Cell> row;
            if (!rows.TryGetValue(reference.RowIndex, out row))
            {
                row = new SortedDictionary<int, Cell>();
                rows.Add(reference.RowIndex, row);
            }

            cell.CellReference = reference.ToString();
            row[reference.ColumnIndex] = cell;
        }

        //Writes the cells to the worksheet part
        internal void Save()
        {
            SheetData sheetData = new SheetData();
            foreach (KeyValuePair<int, SortedDictionary<int, Cell>> row in rows)
            {
                sheetData.Append(new Row(row.Value.Values) { RowIndex = (uint)(row.Key + 1) });
            }

            worksheetPart.Worksheet = new Worksheet(sheetData);
        }
    }
}
