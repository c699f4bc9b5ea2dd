using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace MirageTest.Tests
{
    public class iTunesUtilTests
    {
        static Dictionary<string, object> Read(string xml)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            reader.MoveToContent();
            return iTunesUtil.readDictionary(reader);
        }

        [Fact]
        public void ReadsEachValueKind()
        {
            Dictionary<string, object> dict = Read("<dict>\n<key>s</key><string>text</string>\n"
                + "<key>i</key><integer>-42</integer>\n<key>r</key><real>2.5</real>\n"
                + "<key>d</key><date>2009-05-13T20:23:55Z</date>\n<key>t</key><true/>\n<key>f</key><false/>\n"
                + "<key>b</key><data>AQID</data>\n<key>n</key><dict><key>k</key><string>v</string></dict>\n"
                + "<key>a</key><array><dict><key>x</key><integer>1</integer></dict><dict></dict></array>\n"
                + "<key>l</key><array><string>x</string><integer>2</integer></array>\n</dict>");

            Assert.Equal("text", dict["s"]);
            Assert.Equal(-42L, dict["i"]);
            Assert.Equal(2.5, dict["r"]);
            Assert.Equal(new DateTime(2009, 5, 13, 20, 23, 55), dict["d"]);
            Assert.Equal(true, dict["t"]);
            Assert.Equal(false, dict["f"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, dict["b"]);
            Assert.Equal("v", ((Dictionary<string, object>)dict["n"])["k"]);
            List<object> array = (List<object>)dict["a"];
            Assert.Equal(2, array.Count);
            Assert.Equal(1L, ((Dictionary<string, object>)array[0])["x"]);
            Assert.Empty((Dictionary<string, object>)array[1]);
            Assert.Equal(new List<object> { "x", 2L }, dict["l"]);
        }

        [Fact]
        public void RejectsMalformedInput()
        {
            Assert.Throws<FormatException>(() => Read("<dict><string>no key</string></dict>"));
            Assert.Throws<ArgumentException>(() => Read("<array></array>"));
        }
    }
}
