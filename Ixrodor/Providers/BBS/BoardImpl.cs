using System.Web;
using System.Xml.Serialization;

namespace Ixrodor.Providers.BBS
{
}
