// Stand-in for iTunes' COM library (iTunesLib): iTunes does not run here. The library is the
// library XML named by the setting ITUNES_LIBRARY_XML, and its tracks are the keys of the Tracks
// dict in that XML, in file order.
using System;
using System.Collections.Generic;
using System.Xml;

namespace iTunesLib
{
    public class IITTrack
    {
        public int TrackDatabaseID;
    }

    public class IITTrackCollection : List<IITTrack>
    {
    }

    public class IITLibraryPlaylist
    {
        public IITTrackCollection Tracks = new IITTrackCollection();
    }

    public class iTunesApp
    {
        public string LibraryXMLPath = Environment.GetEnvironmentVariable("ITUNES_LIBRARY_XML");
        public IITLibraryPlaylist LibraryPlaylist = new IITLibraryPlaylist();

        public iTunesApp()
        {
            XmlDocument library = new XmlDocument();
            library.XmlResolver = null;
            library.Load(LibraryXMLPath);
            foreach (XmlNode key in library.SelectNodes("/plist/dict/key[.='Tracks']/following-sibling::dict[1]/key"))
            {
                IITTrack track = new IITTrack();
                track.TrackDatabaseID = Int32.Parse(key.InnerText);
                LibraryPlaylist.Tracks.Add(track);
            }
        }
    }
}
