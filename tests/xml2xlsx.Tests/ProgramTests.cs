/*
 * Tests the xml2xlsx command line end to end. Each test starts the built program through dotnet,
 * then checks its console output, the .xlsx files it leaves in a temporary folder, or both. xUnit
 * makes a new instance for each test, so the constructor writes ItemsXml into a fresh folder and
 * Dispose deletes that folder with everything in it. ReadCells opens a result with the Open XML
 * SDK, requires it to pass validation and turns its cells into strings such as "B2#12.5" to
 * compare with expected lists. The download test points the program at a local HttpListener that
 * demands Basic authentication and gzip
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using Xunit;

namespace xml2xlsx
{
    //Runs the built program as a process, as a user does, on XML in a temporary folder
    public class ProgramTests : IDisposable
    {
        //Children in another order in the second item, which brings a new column
        private const string ItemsXml = "<items><item><name>Apple</name><price>12.5</price></item><item><price>12,5</price><name>Pear</name><color>green</color></item><item><name>Plum</name><price>n/a</price></item></items>";

        //Cells of the workbook made of ItemsXml: "=" text, "#" number
        private static readonly string[] Converted = { "A1=name", "B1=price", "C1=color", "A2=Apple", "B2=12.5", "A3=Pear", "B3=12,5", "C3=green", "A4=Plum", "B4=n/a" };

        /// <summary>
        /// Set once per test instance; every test writes its outputs beside xmlPath, so XlsxFiles
        /// sees only this test's workbooks
        /// </summary>
        private readonly string folder;
        private readonly string xmlPath;

        public ProgramTests()
        {
            folder = Directory.CreateTempSubdirectory("xml2xlsx").FullName;
            xmlPath = Path.Combine(folder, "items.xml");
            File.WriteAllText(xmlPath, ItemsXml);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each argument is added separately to ArgumentList, so paths with spaces need no quoting.
        /// Only standard output is captured
        /// </summary>
        private static (int ExitCode, string Output) Run(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "xml2xlsx.dll"));
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }

            using (Process process = Process.Start(startInfo))
            {
                // Standard output is read to the end before WaitForExit, so a long output cannot
                // fill the pipe and stall the child
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        //Cells in the order of the file, which must be valid
        private static List<string> ReadCells(string path)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(path, false))
            {
                // A workbook that fails Open XML validation fails the test here, before any cell
                // is compared
                Assert.Empty(new OpenXmlValidator().Validate(document));
                // Single() also fails the test unless there is exactly one worksheet. Every cell
                // must carry a data type: numbers get "#", others "=", so the inline string
                // "Apple" in A2 becomes "A2=Apple"
                return document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>()
                    .Select(cell => cell.CellReference + (cell.DataType.Value == CellValues.Number ? "#" : "=") + cell.InnerText).ToList();
            }
        }

        private string[] XlsxFiles()
        {
            // Sorted by name so that several numbered files compare in a fixed order
            return Directory.GetFiles(folder, "*.xlsx").Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        [Fact]
        public void ConvertsEachElementToARowBesideTheXml()
        {
            // The workbook is expected in the XML file's folder, with its name and the .xlsx
            // extension
            string xlsxPath = Path.Combine(folder, "items.xlsx");

            Assert.Contains("Created file " + xlsxPath, Run("-f", xmlPath, "-e", "item").Output);
            Assert.Equal(Converted, ReadCells(xlsxPath));
        }

        [Fact]
        public void NumberElementsBecomeNumbersWhenTheyParse()
        {
            Run("-f", xmlPath, "-e", "item", "-n", "price");

            List<string> cells = ReadCells(Path.Combine(folder, "items.xlsx"));
            // Both "12.5" and "12,5" become the number 12.5, while "n/a" does not parse and stays
            // text
            Assert.Contains("B2#12.5", cells);
            Assert.Contains("B3#12.5", cells);
            Assert.Contains("B4=n/a", cells);
        }

        [Fact]
        public void IgnoredElementsGetNoColumn()
        {
            Run("-f", xmlPath, "-e", "item", "-i", "price");

            // With price ignored, color moves up into column B, and Plum's row holds only its name
            Assert.Equal(new[] { "A1=name", "B1=color", "A2=Apple", "A3=Pear", "B3=green", "A4=Plum" }, ReadCells(Path.Combine(folder, "items.xlsx")));
        }

        [Fact]
        public void SheetCountSplitsIntoNumberedFilesWithHeaders()
        {
            // Three items at two per file give two files. The first holds the header and two
            // items, the first eight cells of Converted
            Run("-f", xmlPath, "-e", "item", "-c", "2");

            Assert.Equal(new[] { "items-001.xlsx", "items-002.xlsx" }, XlsxFiles());
            Assert.Equal(Converted.Take(8), ReadCells(Path.Combine(folder, "items-001.xlsx")));
            // The header row repeats in the second file with all three columns, though Plum has no
            // color
            Assert.Equal(new[] { "A1=name", "B1=price", "C1=color", "A2=Plum", "B2=n/a" }, ReadCells(Path.Combine(folder, "items-002.xlsx")));
        }

        [Fact]
        public void TimeStampGoesIntoTheFileName()
        {
            Run("-f", xmlPath, "-e", "item", "-t");

            // Eight digits, a dash and six digits sit between the base name and the extension
            Assert.Matches(new Regex(@"^items-\d{8}-\d{6}\.xlsx$"), Assert.Single(XlsxFiles()));
        }

        [Fact]
        public void VerboseWritesEachElementNumber()
        {
            // Element numbers start at 1, and each line ends with Environment.NewLine
            Assert.Contains("Processing element 1" + Environment.NewLine + "Processing element 2" + Environment.NewLine + "Processing element 3", Run("-f", xmlPath, "-e", "item", "-v").Output);
        }

        [Theory]
        [InlineData("Arguments:", "-h")]
        [InlineData("Specify path to XML file.", "-e", "item")]
        [InlineData("Specify root element in XML file.", "-f", "items.xml")]
        [InlineData("Parameter sheet_count must by positive number.", "-f", "items.xml", "-e", "item", "-c", "-1")]
        [InlineData("Could not convert string `abc' to type Int32", "-f", "items.xml", "-e", "item", "-c", "abc")]
        public void WrongArgumentsPrintTheMessageAndUsage(string message, params string[] args)
        {
            (int exitCode, string output) = Run(args);

            // Each case expects a nonzero exit code, its own message and the usage text
            Assert.NotEqual(0, exitCode);
            Assert.Contains(message, output);
            Assert.Contains("Usage:", output);
            Assert.Contains("Path to XML file.", output);
        }

        [Fact]
        public void MissingXmlFileWritesNoWorkbook()
        {
            // The message comes on standard output, and no workbook is created
            Assert.Contains("XML file not found.", Run("-f", Path.Combine(folder, "missing.xml"), "-e", "item").Output);
            Assert.Empty(XlsxFiles());
        }

        [Fact]
        public void DownloadsWithBasicAuthenticationAndGzip()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so
            // HttpListener can bind to that port
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/";
            portFinder.Stop();
            string downloadPath = Path.Combine(folder, "downloaded.xml");

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The discarded task keeps answering requests in the background until the listener
                // stops listening
                _ = Serve(listener);

                // A wrong password gets a 401 answer, which the program reports, and no workbook
                // is written
                Assert.Contains("(401)", Run("-u", url + "items.xml", "-x", "-s", "user", "-p", "wrong", "-f", downloadPath, "-e", "item").Output);
                Assert.Empty(XlsxFiles());

                // With the right password the download is saved at the -f path as plain XML equal
                // to ItemsXml, then converted beside it as downloaded.xlsx
                Run("-u", url + "items.xml", "-x", "-s", "user", "-p", "secret", "-f", downloadPath, "-e", "item");
                Assert.Equal(ItemsXml, File.ReadAllText(downloadPath));
                Assert.Equal(Converted, ReadCells(Path.Combine(folder, "downloaded.xlsx")));
            }
        }

        //Asks for user "user" with password "secret", then answers ItemsXml in gzip where the request accepts it
        private static async Task Serve(HttpListener listener)
        {
            // Basic authentication sends the Base64 of the ASCII text "user:secret"
            string authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret"));
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // An exact string match, so a missing header or any other credentials get 401 with
                // a challenge
                if (context.Request.Headers["Authorization"] != authorization)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"items\"");
                }
                else if (!(context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
                {
                    // A request that does not accept gzip gets 406 and no body, so a successful
                    // conversion shows that the program asked for gzip
                    context.Response.StatusCode = 406;
                }
                else
                {
                    context.Response.AddHeader("Content-Encoding", "gzip");
                    // Disposing the GZipStream writes the end of the gzip data before the response
                    // is closed
                    using (GZipStream gzip = new GZipStream(context.Response.OutputStream, CompressionMode.Compress))
                    {
                        gzip.Write(Encoding.UTF8.GetBytes(ItemsXml));
                    }
                }

                // Every response is closed, 401 and 406 ones included, so the client gets its
                // answer and the loop can wait for the next request
                context.Response.Close();
            }
        }
    }
}
