/*
 * Holds the settings for one conversion run: input XML path, the repeated element that becomes a
 * row, lists of child names to parse as numbers or skip, rows per output file, naming and download
 * options.
 */
using System.Collections.Generic;

namespace xml2xlsx
{
    class AppArguments
    {
        public AppArguments()
        {
            XmlFile = string.Empty;
            RootElement = string.Empty;
            // Both lists start null, and the converter checks for null before using them, so null
            // means no element is treated specially.
            NumberElements = null;
            IgnoreElements = null;
            ElementsInSheet = 0;
            AddTimeStamp = false;
            Verbose = false;
            Url = string.Empty;
            NoProxy = false;
            Username = string.Empty;
            Password = string.Empty;
        }

        public string XmlFile { get; set; }
        public string RootElement { get; set; }
        public List<string> NumberElements { get; set; }
        public List<string> IgnoreElements { get; set; }
        public int ElementsInSheet { get; set; }
        public bool AddTimeStamp { get; set; }
        public bool Verbose { get; set; }
        public string Url { get; set; }
        public bool NoProxy { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
