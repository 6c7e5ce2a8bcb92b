/*
 * Exception whose message is chosen by whether a CRC was present; HasCrc keeps the constructor's
 * flag so handlers can tell the two cases apart.
 */
using System;

namespace Seldevel.ImportExport
{
    public class CrcValidationFailedException : Exception
    {
        public CrcValidationFailedException(bool hasCrc)
            : base(ToCrcExceptionMessage(hasCrc))
        {
            HasCrc = hasCrc;
        }

        public bool HasCrc { get; private set; }

        public static String ToCrcExceptionMessage(bool hasCrc)
        {
            return hasCrc ? CoreLib.ViewTree.PublishGroup(65498) : CoreLib.ViewTree.PublishGroup(65391);
        }

    }
}
