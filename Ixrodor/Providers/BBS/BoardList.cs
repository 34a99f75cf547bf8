using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ixrodor.Providers.BBS
{
    /// <summary>
    /// Serialization type for the board list.
    /// </summary>
    [XmlRoot("boardlist")]
    class BoardList
    {
        /// <summary>
        /// Each board is a repeated "board" element directly under the root, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("board")]
        public BoardEntry[] boardList;

        /// <summary>
        /// Read the board list from "boardlist.xml" in the
        /// current directory.
        /// 
        /// This method returns an empty board list if
        /// the list can't be read.
        /// </summary>
        /// <returns>The installed board list.</returns>
        public static BoardList Read()
        {
            XmlSerializer serial = new XmlSerializer(typeof(BoardList));
            try
            {
                // The relative path resolves against the current working directory, which may
                // differ from the executable's folder.
                using (Stream file = new FileStream("boardlist.xml",FileMode.Open,FileAccess.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // A DOCTYPE is skipped rather than rejected, and with no resolver no external
                    // entities are fetched.
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(file, settings))
                    {
                        return (BoardList)serial.Deserialize(reader);
                    }
                }
            }
            catch
            {
                // Any failure lands here, and the returned list's boardList field is null, not an
                // empty array.
                return new BoardList();
            }
        }
    }
}
