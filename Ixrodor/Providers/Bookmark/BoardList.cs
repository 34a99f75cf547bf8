/*
 * Loads board entries by deserializing "boardlist.xml", resolved against the current directory,
 * whose root element "bookmark" holds repeated "board" elements.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Ixrodor.Providers.Bookmark
{
    [XmlRoot("bookmark")]
    public class BoardList
    {
        [XmlElement("board")]
        public BoardEntry[] boardList;

        public static BoardList Read()
        {
            var serializer = new XmlSerializer(typeof(BoardList));
            try {
                using (var fs = new FileStream("boardlist.xml", FileMode.Open)) {
                    return (BoardList)serializer.Deserialize(fs);
                }
            }
            catch (Exception) {
                // Any failure, such as a missing file or malformed XML, returns a BoardList whose
                // boardList field is left null.
                return new BoardList() { };
            }

        }
    }
}
