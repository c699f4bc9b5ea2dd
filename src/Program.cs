/*
 * Reads the iTunes library XML, an Apple property list, into nested dictionaries, then analyzes
 * every track in the library playlist that has a Location and stores each non-null result in a
 * Mirage database. Main positions one XmlTextReader on a dict element and hands it to
 * iTunesUtil.readDictionary, which recurses through readValue, readArray and readString. All of
 * these share that reader, and each expects it to sit on the element it parses. Values come back
 * as string, Int64, Double, DateTime, bool, byte array, nested dictionary or List<object>.
 */
using System;
using System.Collections.Generic;
using iTunesLib;
using System.Xml;
using Mirage;

namespace MirageTest
{
    class Program
    {
        static void Main(string[] args)
        {
            iTunesApp iTunes = new iTunesApp();
            IITTrackCollection tracks = iTunes.LibraryPlaylist.Tracks;
            // This starts empty and is replaced by the parsed dictionary once the XML has been
            // read.
            Dictionary<string, object> library = new Dictionary<string, object>();
            Mirage.Db db = new Mirage.Db();

            using (XmlTextReader reader = new XmlTextReader(iTunes.LibraryXMLPath))
            {
                // With no resolver, the reader does not try to fetch external resources such as
                // the DTD named in the plist DOCTYPE.
                reader.XmlResolver = null;

                // Each of these empty loops advances the reader until it reaches the named start
                // element or runs out of input.
                while (reader.Read() && (reader.NodeType != XmlNodeType.Element || reader.Name != "plist"))
                {
                }

                while (reader.Read() && (reader.NodeType != XmlNodeType.Element || reader.Name != "dict"))
                {
                }


                // This finds the next dict start element after the top-level one, which is the
                // first nested dict in document order; its contents become the library map that
                // the track loop below indexes.
                while (reader.Read() && (reader.NodeType != XmlNodeType.Element || reader.Name != "dict"))
                {
                }

                // readDictionary requires the reader to be on a dict start element, or it throws
                // ArgumentException.
                library = iTunesUtil.readDictionary(reader);
            }

            foreach(IITTrack track in tracks)
            {
                // Each lookup assumes the XML holds an entry for this TrackDatabaseID; a track
                // without a "Location" key (a stream or a missing file) is skipped.
                if (!((Dictionary<string, object>)library[track.TrackDatabaseID.ToString()]).ContainsKey("Location")) continue;
                Console.WriteLine("Analyzing: " + ((Dictionary<string, object>)library[track.TrackDatabaseID.ToString()])["Location"]);

                // Remove(0, 17) drops a fixed 17-character prefix of the Location URL, and the
                // rest is unescaped, so Analyze gets a local path; a location with a different
                // prefix length yields a wrong path.
                Mirage.Scms scms = Mirage.Mir.Analyze(Uri.UnescapeDataString(((Dictionary<string, object>)library[track.TrackDatabaseID.ToString()])["Location"].ToString().Remove(0, 17)));
                // Only analyses that return a result are stored, keyed by the numeric database id;
                // the completion message below is printed either way.
                if(scms != null) db.AddTrack(track.TrackDatabaseID, scms);

                Console.WriteLine("Analysis of: " + ((Dictionary<string, object>)library[track.TrackDatabaseID.ToString()])["Location"] + " complete");
            }
        }
    }

    class iTunesUtil
    {
        /// <summary>
        /// Parses alternating key and value elements until the matching end dict element, returning
        /// a map from each key's text to its parsed value.
        /// </summary>
        public static Dictionary<string, object> readDictionary(XmlTextReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "dict")
            {
                throw new ArgumentException("Invalid node type or name");
            }

            Dictionary<string, object> ret = new Dictionary<string, object>();

            while (true)
            {
                Boolean firstRead;
                // This skips text, whitespace and end elements such as the end of a string value,
                // stopping at the next start element or at an end dict element.
                do
                {
                    firstRead = reader.Read();
                }
                while (firstRead && reader.NodeType != XmlNodeType.Element && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "dict"));



                // If input ends before the end dict element, the pairs read so far are returned.
                if (!firstRead)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name != "dict")
                    {
                        throw new FormatException("Expected the </dict> node.");
                    }
                    return ret;
                }

                if (reader.Name != "key")
                {
                    throw new FormatException("Expected the <key> element.");
                }

                // This moves from the key element to its text node so that Value holds the key
                // name.
                reader.Read();
                string key = reader.Value;
                
                Boolean secondRead;
                // This skips the end key element and whitespace to reach the value's start
                // element, which readValue requires.
                do
                {
                    secondRead = reader.Read();
                }
                while (secondRead && reader.NodeType != XmlNodeType.Element);


                object val = readValue(reader);

                // A repeated key overwrites the earlier value rather than throwing.
                ret[key] = val;
            }

            return ret;
        }

        /// <summary>
        /// Dispatches on the current element's name, and each case reads the element's content.
        /// </summary>
        static object readValue(XmlTextReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                throw new ArgumentException("Expected an element.");
            }
            string name = reader.Name;
            switch (name)
            {
                case "string":
                    return readString(reader);

                case "integer":
                    {
                        string s = readString(reader);
                        return Int64.Parse(s);
                    }

                case "real":
                    {
                        string s = readString(reader);
                        // The invariant culture makes "." the decimal separator whatever the
                        // machine's locale is.
                        return Double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                    }

                case "date":
                    {
                        // Sample: 2009-05-13T20:23:55Z
                        string s = readString(reader);
                        s = s.Substring(0, s.Length - 1); // Strip trailing "Z"

                        // The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss, so the
                        // sample above parses once its Z is removed.
                        return DateTime.ParseExact(s, "s", null);
                    }

                case "true":
                    // The boolean elements carry no content, so the reader simply moves past the
                    // tag.
                    reader.Read();
                    return true;

                case "false":
                    reader.Read();
                    return false;

                case "data":
                    {
                        string s = readString(reader);
                        return Convert.FromBase64String(s);
                    }

                case "dict":
                    {
                        return readDictionary(reader);
                    }

                case "array":
                    return readArray(reader);
            }

            throw new FormatException("Unknown element name: " + name);
        }

        /// <summary>
        /// This moves to the child node and returns its Value; the caller's next scan skips the
        /// closing tag.
        /// </summary>
        static string readString(XmlTextReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                throw new ArgumentException("Expected an element.");
            }

            reader.Read();
            return reader.Value;
        }

        // Read an array and assume that the current node is <array>.
        // Returns a List of objects.
        static List<object> readArray(XmlTextReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "array")
            {
                throw new ArgumentException("Invalid node type or name");
            }

            List<object> ret = new List<object>();

            while (true)
            {
                Boolean firstRead;
                do
                {
                    firstRead = reader.Read();
                }
                while (firstRead && reader.NodeType != XmlNodeType.Element && (reader.NodeType != XmlNodeType.EndElement || reader.Name != "array"));
                if (!firstRead)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name != "array")
                    {
                        throw new FormatException("Expected the </array> node.");
                    }
                    return ret;
                }

                object val = readValue(reader);
                ret.Add(val);
            }
            return ret;
        }
    }
    
}
