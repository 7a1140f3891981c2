//Replacement of the ExtremeML library, made for xml2xlsx on DocumentFormat.OpenXml: only the members that xml2xlsx calls.
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExtremeML.Packaging
{
    public class SpreadsheetDocumentWrapper : IDisposable
    {
        private readonly SpreadsheetDocument document;

        private SpreadsheetDocumentWrapper(SpreadsheetDocument document)
        {
            this.document = document;
            WorkbookPart workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook(new Sheets());
            WorkbookPart = new WorkbookPartWrapper(workbookPart);
        }

        public WorkbookPartWrapper WorkbookPart { get; }

        //Creates a new workbook at the path
        public static SpreadsheetDocumentWrapper Create(string path)
        {
            return new SpreadsheetDocumentWrapper(SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook));
        }

        //Writes the cells of each worksheet, then saves and closes the file
        public void Dispose()
        {
            foreach (WorksheetPartWrapper worksheetPart in WorkbookPart.WorksheetParts.Items)
            {
                worksheetPart.Worksheet.Save();
            }

            document.Dispose();
        }
    }
}
