/*
 * Delegate receiving IClientAlertActionEventArgs for an alert action and returning nothing.
 */
using MimeKit;
using Newtonsoft.Json;
using Seldevel.Alerts;
using Seldevel.Model;

namespace CoreLib
{
    public delegate void PluginToken(IClientAlertActionEventArgs args);
}
