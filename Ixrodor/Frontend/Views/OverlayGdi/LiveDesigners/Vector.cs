/*
 * Holds two double coordinates as a mutable value type.
 */
using System.Xml.Serialization;

namespace Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners
{
    public struct Vector
    {
        /// <summary>
        /// Assignment copies both fields; a default instance holds zeros.
        /// </summary>
        public double x, y;
    }
}
