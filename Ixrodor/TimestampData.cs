/*
 * Declares a contract for objects exposing a readable and writable DateTime timestamp.
 */
using System;

namespace Ixrodor
{
    public interface TimestampData
    {
        DateTime TimeStamp
        {
            get;
            set;
        }
    }
}
