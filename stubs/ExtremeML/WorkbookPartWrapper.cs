//Replacement of the ExtremeML library, made for xml2xlsx on DocumentFormat.OpenXml: only the members that xml2xlsx calls.
using DocumentFormat.OpenXml.Packaging;

namespace ExtremeML.Packaging
{
    public class WorkbookPartWrapper
    {
        internal WorkbookPartWrapper(WorkbookPart workbookPart)
        {
            WorksheetParts = new WorksheetPartWrapperCollection(workbookPart);
        }

        public WorksheetPartWrapperCollection WorksheetParts { get; }
    }
}
