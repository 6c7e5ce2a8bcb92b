/*
 * Extension that passes its arguments to LoadPP2 on a ping server, adding false as the final
 * argument, so callers can rely on defaults for everything except data.
 */
using IxdaRex.WPF;
using Utils;
using GalaSoft.MvvmLight.CommandWpf;
using Seldevel;

namespace IxdaRex
{
    public static class MenuAttribute
    {
        public static string PublishGroup (this Seldevel.Controller.IPingServer server, byte[] data, string agentId = null, int sampleRate = -1, bool loadTargetsAndNames = false, string enginePath = null, string warning = null)
        {
            return server.LoadPP2(data, agentId, sampleRate, loadTargetsAndNames, enginePath, warning, false);
        }
    }
}
