/*
 * Exception that carries a message together with the inner exception that caused it.
 */
using System;

namespace Seldevel.Controller
{
    public class DeletedMissingRouteDataException : Exception
    {
        public DeletedMissingRouteDataException(string msg, Exception inner) : base(msg, inner) { }
    }
}
