using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mono.Options;

namespace xml2xlsx
{
    class Program
    {
        /// <summary>
        /// Always ends the process with exit code -1, so no check after a call to this runs. A null
        /// or empty Message prints no message line.
        /// </summary>
        static void ShowHelp(string Message, OptionSet OptionSet)
        {
            //Display message
            if (!string.IsNullOrEmpty(Message))
            {
                Console.WriteLine(Message + Environment.NewLine);
            }

            //Display usage info
            Console.WriteLine("Usage: " + Environment.NewLine + AppDomain.CurrentDomain.FriendlyName + " -f XML file -e root element [-n elements with numeric values] [-i ignored elements] [-c maximum rows in spreadsheet] [-t add current time to XLSX file name] [-v be more verbose] [-u url [-x don't use proxy] [-s username] [-p password]]");
            Console.WriteLine();

            // Describe options
            Console.WriteLine("Arguments:");
            OptionSet.WriteOptionDescriptions(Console.Out);
            Console.WriteLine(Environment.NewLine + "This program contains following components:" + Environment.NewLine + "NDesk.Options parser: http://ndesk.org/Options" + Environment.NewLine + "ExtremeML library: http://www.extrememl.com");

            //Quit
            Environment.Exit(-1);
        }

        static void Main(string[] args)
        {
            AppArguments appArguments = new AppArguments();
            bool showHelp = false;

            // A trailing "=" marks an option that needs a value. For the plain flags, v is null
            // when the flag is switched off with a trailing "-". The list splits drop blanks, so
            // "a,,b" gives two names.
            OptionSet options = new OptionSet
            {
                {"?|h|help", "Displays this help.", v => showHelp = v != null },
                {"f|file=", "Path to XML file.", v => appArguments.XmlFile = v },
                {"e|element=", "Root element in XML file.", v => appArguments.RootElement = v},
                {"n|number_elements=", "Comma separated list of elements with numeric values. Values in these elements will be stored in the XLSX file as numeric values.", v => appArguments.NumberElements =  v.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList()},
                {"i|ignore_elements=", "Comma separated list of ignored elements in XML file.", v => appArguments.IgnoreElements =  v.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList()},
                {"c|sheet_count=", "Maximum saved elements to each spreadsheet.", (int v) => appArguments.ElementsInSheet = v },
                {"t|add_time", "Add current time to XLSX file name.", v => appArguments.AddTimeStamp = v != null},
                {"v|verbose", "Write element number to console.", v => appArguments.Verbose = v != null},
                {"u|url=", "Remote XML file URL.", v => appArguments.Url = v },
                {"x|noproxy", "Don't use proxy to download file.", v => appArguments.NoProxy = v != null },
                {"s|username=", "Username to authenticate to remote server.", v => appArguments.Username = v },
                {"p|password=", "Password to authenticate to remote server.", v => appArguments.Password = v }
            };

            // A parse error, such as a non-integer value for -c, prints the parser's message and
            // then exits through ShowHelp.
            try
            {
                options.Parse(args);
            }
            catch (OptionException e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine();
                ShowHelp(null, options);
            }

            //Check errors
            if (showHelp)
            {
                //Show help
                ShowHelp(null, options);
            }

            // The file path is required even with -u, because the download is saved to this path.
            if (string.IsNullOrEmpty(appArguments.XmlFile))
            {
                //Show help
                ShowHelp("Specify path to XML file.", options);
            }

            if (string.IsNullOrEmpty(appArguments.RootElement))
            {
                //Show help
                ShowHelp("Specify root element in XML file.", options);
            }

            // Zero is accepted and means one unsplit file; only negative counts are rejected.
            if (appArguments.ElementsInSheet < 0)
            {
                //Show help
                ShowHelp("Parameter sheet_count must by positive number.", options);
            }

            //Real work
            try
            {
                Xml2Xlsx xml2xlsx = new Xml2Xlsx();
                xml2xlsx.ConvertToXlsx(appArguments);
            }
            catch (Exception e)
            {
                // Download and conversion errors all end here. The stack trace is shown only in
                // verbose mode, and Main still returns normally.
                if (appArguments.Verbose)
                {
                    Console.WriteLine(e.StackTrace);
                    Console.WriteLine();
                }

                Console.WriteLine(e.Message);
            }
        }
    }
}
