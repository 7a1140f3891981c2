//Replacement of the ExtremeML library, made for xml2xlsx on DocumentFormat.OpenXml: only the members that xml2xlsx calls.
namespace ExtremeML.Packaging
{
    public class WorksheetPartWrapper
    {
        internal WorksheetPartWrapper(WorksheetWrapper worksheet)
        {
            Worksheet = worksheet;
        }

        public WorksheetWrapper Worksheet { get; }
    }
}
