/*
 * Loads a board list from boardlist.xml in the current directory, where each board element carries
 * title, uri and type attributes. Any failure, such as a missing file or malformed XML, yields an
 * empty BoardList whose boardList array is null.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ixrodor.Providers.BBS
{
    [XmlRoot("boardlist")]
    class BoardList
    {
        [XmlElement("board")]
        public BoardEntry[] boardList;

        public static BoardList Read()
        {
            var serializer = new XmlSerializer(typeof(BoardList));
            try
            {
                using (System.IO.Stream stream = new FileStream("boardlist.xml", FileMode.Open))
                {
                    return (BoardList)serializer.Deserialize(stream);
                }
            }
            catch
            {
                return new BoardList();
            }
        }
    }

    [XmlType]
    class BoardEntry
    {
        [XmlAttribute]
        public string title;
        [XmlAttribute]
        public string uri;
        [XmlAttribute]
        public string type;
    }
}
