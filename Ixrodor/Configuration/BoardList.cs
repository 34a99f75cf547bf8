/*
 * Loads the board entries from boardlist.xml in the working directory through XmlSerializer; if
 * the file cannot be opened or parsed, the result holds an empty array instead of throwing.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ixrodor.Configuration
{
	[XmlRoot("boardList")]
	public class BoardList
	{
		[XmlElement("board")]
		public BoardEntry[] boardList;

		public static BoardList Read()
		{
			var serializer = new XmlSerializer(typeof(BoardList));
			try {
				using (Stream stream = new FileStream("boardlist.xml", FileMode.Open, FileAccess.Read)) {
					return (BoardList)serializer.Deserialize(stream);
				}
			} catch {
				return new BoardList { boardList = new BoardEntry[0] };
			}
		}
	}
}
