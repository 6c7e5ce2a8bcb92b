/*
 * Exception type with only a parameterless constructor and no extra data.
 */
using System;

namespace MagHubClient
{
    public class NotConnectedToHubException : Exception
    {
        public NotConnectedToHubException()
        {

        }
    }
}
