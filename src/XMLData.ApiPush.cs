/*
 * Loads two XML files from Program.ExeDir into static dictionaries shared by the whole process,
 * one of integer intervals and one of string values. Each Build method must run before its
 * property is read, because both properties start null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace cynetec
{
    public class XMLData
    {
        private static Dictionary<string, string> _cclookup;
        private static Dictionary<string, int> _intervalLookup;

        public static Dictionary<string, string> CCLookup
        {
            get { return _cclookup; }
            set { _cclookup = value; }
        }
        public static Dictionary<string, int> IntervalLookup
        {
            get { return _intervalLookup; }
            set { _intervalLookup = value; }
        }

        public static void BuildIntervalLookup()
        {
            _intervalLookup = new Dictionary<string, int>();

            string filename = Path.Combine(Program.ExeDir, "IntervalData.xml");

            XDocument xDoc = XDocument.Load(filename);

            IEnumerable<XElement> xm = xDoc.Root.DescendantNodes().OfType<XElement>();

            // Includes every descendant element, not just direct children; a repeated name throws,
            // and a parent element's value is the joined text of its descendants.
            Dictionary<string, string> tempLookup = xm.ToDictionary(n => n.Name.ToString(), n => n.Value);

            foreach (KeyValuePair<string, string> entry in tempLookup)
            {
                // Removes every "ZZ" from the name, so ZZ30 becomes 30. A value that is not
                // numeric makes int.Parse throw, which leaves the lookup partly filled.
                _intervalLookup.Add(entry.Key.Replace("ZZ",""), int.Parse(entry.Value));
            }
        }

        public static void BuildCCLookup()
        {

            string filename = Path.Combine(Program.ExeDir, "CCAddresses.xml");

            // Reset before loading, so a missing file leaves an empty dictionary instead of the
            // previous one.
            _cclookup = new Dictionary<string, string>();
            XDocument xDoc = XDocument.Load(filename);
            IEnumerable<XElement> xm = xDoc.Root.DescendantNodes().OfType<XElement>();
            _cclookup = xm.ToDictionary(n => n.Name.ToString(), n => n.Value);
        }


    }
}
