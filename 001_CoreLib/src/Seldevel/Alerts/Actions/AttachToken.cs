/*
 * Holds a token string together with a dictionary of named parameter values.
 */
using System.Collections.Generic;

namespace Seldevel.Alerts.Actions
{
    public class AttachToken
    {
        public AttachToken()
        {
        }

        public string Token { get; set; }
        public Dictionary<string, object> Params { get; set; }
    }

}
