//Replacement of the ExtremeML library, made for xml2xlsx on DocumentFormat.OpenXml: only the members that xml2xlsx calls.
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExtremeML.Packaging
{
    public class WorksheetPartWrapperCollection
    {
        private readonly WorkbookPart workbookPart;

        internal WorksheetPartWrapperCollection(WorkbookPart workbookPart)
        {
            this.workbookPart = workbookPart;
            Items = new List<WorksheetPartWrapper>();
        }

        internal List<WorksheetPartWrapper> Items { get; }

        //Adds a worksheet of the name to the workbook
        public WorksheetPartWrapper Add(string name)
        {
            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            workbookPart.Workbook.Sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = (uint)(Items.Count + 1), Name = name });
            WorksheetPartWrapper worksheetPartWrapper = new WorksheetPartWrapper(new WorksheetWrapper(worksheetPart));
            Items.Add(worksheetPartWrapper);
            return worksheetPartWrapper;
        }
    }
}
