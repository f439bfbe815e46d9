/*
 * XMLData loads two XML files from Program.ExeDir into static lookups: element name to integer for
 * intervals, and element name to text for CC addresses. Each lookup stays null until its Build
 * method runs, and a second call replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace cynetec
{
    public class XMLData
    {

        private static Dictionary<string, string> _cclookup;

        private static Dictionary<string, int> _intervalLookup;

        public static Dictionary<string, string> CCLookup { get { return _cclookup; } set { _cclookup = value; } }

        public static Dictionary<string, int> IntervalLookup { get { return _intervalLookup; } set { _intervalLookup = value; } }

        public static void BuildIntervalLookup()
        {
            _intervalLookup = new Dictionary<string, int>();
            // Every descendant element becomes an entry, including parent elements whose Value
            // joins their children's text. ToDictionary throws on a repeated element name,
            // int.Parse throws on non-numeric text, and Add throws when two names match once "ZZ"
            // is removed: "ZZ30" becomes key "30".
            foreach (var item in XDocument.Load(Path.Combine(Program.ExeDir, "IntervalData.xml")).Root.DescendantNodes().OfType<XElement>().ToDictionary(n => n.Name.ToString(), n => n.Value)) 
                
                _intervalLookup.Add(item.Key.Replace("ZZ", ""), int.Parse(item.Value));
        }

        public static void BuildCCLookup()
        {
            var filename = Path.Combine(Program.ExeDir, "CCAddresses.xml");

            _cclookup = new Dictionary<string, string>();

            // Repeated element names make ToDictionary throw, and values keep their raw text.
            _cclookup = XDocument.Load(filename).Root.DescendantNodes().OfType<XElement>().ToDictionary( n => n.Name.ToString(), n => n.Value );
        }

    }
}
