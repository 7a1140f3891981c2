/*
 * Streams an XML file, after an optional download, and writes each occurrence of a chosen element
 * that has child elements as one spreadsheet row, with child element names as headers in row 0.
 * ConvertToXlsx drives the run: it calls DownloadFile when a URL is given, then fills cells from
 * the elements XEnum yields one at a time, and closes the file and opens a new one through
 * CreateSpreadsheet when a row limit is set. Column order, the current row and the file counter
 * are instance fields, so they carry over between split files and between repeated calls on one
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using ExtremeML.Packaging;
using ExtremeML.Spreadsheet.Address;
using System.IO;
using System.Net;
using System.Globalization;

namespace xml2xlsx
{
    class Xml2Xlsx
    {
        /// <summary>
        /// Child names in the order first seen; a name's index is its column in every output file.
        /// </summary>
        private List<string> sheetColumns;
        /// <summary>
        /// Last data row written in the current sheet; row 0 holds headers, so the first data row
        /// is 1.
        /// </summary>
        private int sheetRow;
        /// <summary>
        /// Number for the next split file, starting at 1 and advanced only when splitting is on.
        /// </summary>
        private int sheetCounter;
        /// <summary>
        /// Advanced only while printing Verbose progress messages.
        /// </summary>
        private int elementCounter;

        public Xml2Xlsx()
        {
            sheetColumns = new List<string>();
            sheetRow = 0;
            sheetCounter = 1;
            elementCounter = 0;
        }

        /// <summary>
        /// Holds one matching element at a time instead of the whole document. A match nested
        /// inside another match is not yielded separately, because reading the outer subtree moves
        /// the reader past it.
        /// </summary>
        private IEnumerable<XElement> XEnum(string xmlFile, string elementName)
        {
            using (XmlReader reader = XmlReader.Create(xmlFile))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == elementName)
                    {
                        // The subtree reader starts before the element, so one Read is needed
                        // before XNode.ReadFrom can build it.
                        XmlReader subtree = reader.ReadSubtree();
                        subtree.Read();
                        XElement xel = XNode.ReadFrom(subtree) as XElement;
                        subtree.Close();

                        if (xel != null)
                            yield return xel;
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// The timestamp is taken on each call, so split files can differ in it. For "in/data.xml"
        /// with splitting on and no timestamp, calls give "data-001.xlsx", "data-002.xlsx" in "in";
        /// without splitting every call gives "data.xlsx".
        /// </summary>
        private string GenerateFileName(AppArguments appArguments)
        {
            string dir = Path.GetDirectoryName(appArguments.XmlFile);

            string timeStamp;
            if (appArguments.AddTimeStamp)
            {
                timeStamp = DateTime.Now.ToString("-yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            }
            else
            {
                timeStamp = string.Empty;
            }

            string sheetCount;
            if (appArguments.ElementsInSheet > 0)
            {
                // Pads to three digits; numbers past 999 simply grow longer.
                sheetCount = "-" + sheetCounter.ToString("000");
                sheetCounter++;
            }
            else
            {
                sheetCount = string.Empty;
            }

            string newFile = Path.GetFileNameWithoutExtension(appArguments.XmlFile) + timeStamp + sheetCount + ".xlsx";
            // A bare file name has an empty directory, so the output lands in the current working
            // directory.
            if (!string.IsNullOrEmpty(dir))
                newFile = Path.Combine(dir, newFile);

            return newFile;
        }

        /// <summary>
        /// Each call also consumes one split number when splitting is on.
        /// </summary>
        private SpreadsheetDocumentWrapper CreateSpreadsheet(AppArguments appArguments)
        {
            string xlsxPath = GenerateFileName(appArguments);

            SpreadsheetDocumentWrapper spreadsheetDocument = SpreadsheetDocumentWrapper.Create(xlsxPath);
            Console.WriteLine("Created file " + xlsxPath);
            return spreadsheetDocument;
        }

        public void ConvertToXlsx(AppArguments appArguments)
        {
            if (appArguments.Url.Length > 0)
            {
                DownloadFile(appArguments);
            }

            // Checked after any download, so it covers the downloaded copy.
            if (!File.Exists(appArguments.XmlFile))
            {
                Console.WriteLine("XML file not found.");
                return;
            }

            //Create new XLSX
            SpreadsheetDocumentWrapper spreadsheetDocument = CreateSpreadsheet(appArguments);
            WorksheetPartWrapper worksheetPart = spreadsheetDocument.WorkbookPart.WorksheetParts.Add("Sheet1");

            foreach (XElement xel in XEnum(appArguments.XmlFile, appArguments.RootElement))
            {
                // Elements without child elements take no row.
                if (xel.HasElements)
                {
                    bool first = true;
                    if (appArguments.Verbose)
                        Console.WriteLine("Processing element " + (++elementCounter).ToString());

                    foreach (XNode node in xel.Nodes())
                    {
                        XElement section = node as XElement;
                        if (section != null)
                        {
                            string element = section.Name.LocalName;
                            if (!string.IsNullOrEmpty(element))
                            {
                                if (appArguments.IgnoreElements != null)
                                {
                                    if (appArguments.IgnoreElements.Contains(element))
                                        continue;
                                }

                                // The row advances at the first kept child, so an element whose
                                // children are all ignored takes no row.
                                if (first)
                                {
                                    first = false;
                                    sheetRow++;
                                }

                                // Value joins all descendant text, so nested markup inside a child
                                // becomes one cell.
                                string value = section.Value;

                                //Get column from column name
                                int sheetColumn = sheetColumns.IndexOf(element);
                                if (sheetColumn == -1)
                                {
                                    sheetColumns.Add(element);
                                    sheetColumn = sheetColumns.Count - 1;
                                    //Write column name to first row
                                    worksheetPart.Worksheet.SetCellValue(new GridReference(0, sheetColumn), element);
                                }

                                double numValue;
                                if (appArguments.NumberElements != null)
                                {
                                    //Save cell value as number
                                    if (appArguments.NumberElements.Contains(element) && Double.TryParse(value.Replace(",", "."), System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out numValue))
                                    {
                                        worksheetPart.Worksheet.SetCellValue(new GridReference(sheetRow, sheetColumn), numValue);
                                        continue;
                                    }
                                }

                                //Save cell value as string
                                worksheetPart.Worksheet.SetCellValue(new GridReference(sheetRow, sheetColumn), value);
                            }
                        }
                    }

                    if (appArguments.ElementsInSheet > 0)
                    {
                        // With ElementsInSheet 100, the file closes right after its 100th data
                        // row, so each file holds at most 100 rows.
                        if (sheetRow >= appArguments.ElementsInSheet)
                        {
                            //Save and create new spreadsheet
                            spreadsheetDocument.Dispose();
                            spreadsheetDocument = CreateSpreadsheet(appArguments);
                            worksheetPart = spreadsheetDocument.WorkbookPart.WorksheetParts.Add("Sheet1");

                            // Reset so the next data row in the new file is 1 again.
                            sheetRow = 0;

                            //Write column names to spreadsheet
                            for (int i = 0; i < sheetColumns.Count; i++)
                            {
                                worksheetPart.Worksheet.SetCellValue(new GridReference(0, i), sheetColumns[i]);
                            }
                        }
                    }
                }
            }

            //Save XLSX
            spreadsheetDocument.Dispose();
        }

        /// <summary>
        /// Overwrites any file at XmlFile; request failures propagate to the caller of
        /// ConvertToXlsx.
        /// </summary>
        private void DownloadFile(AppArguments appArguments)
        {
            using (GzipWebClient client = new GzipWebClient())
            {
                //Disable proxy
                if (appArguments.NoProxy)
                {
                    // A null proxy makes the client connect directly rather than through the
                    // default proxy.
                    client.Proxy = null;
                }

                //Add username and password to request
                if (appArguments.Username.Length > 0)
                {
                    // Set only when a user name is given; an empty password is still sent with it.
                    client.Credentials = new NetworkCredential(appArguments.Username, appArguments.Password);
                }

                Uri url = new Uri(appArguments.Url);
                client.DownloadFile(url, appArguments.XmlFile);
            }
        }
    }
}
