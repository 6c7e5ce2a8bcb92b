using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using CoreLib;

namespace IxdaRex;

public class StoreQueue : DockingPaneSettings
{
    public StoreQueue()
    {
    }

    /// <summary>
    /// Runs a tool from the 32-bit system folder and parses its output into address and
    /// hardware-address pairs.
    /// </summary>
    public IList<EmulatorDesigner> PublishGroup()
    {
        string toolPath = OptionsDesigner.PublishGroup(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), IxdaRex.MemoryConverter.PublishGroup(390));
        string argument = MemoryConverter.PublishGroup(407);
        string path = argument;
        string output = Utils.StubTypeSymbolDictionary.QuoteDrive(toolPath, new string[1] { path });
        List<EmulatorDesigner> list = new List<EmulatorDesigner>();
        // Splitting on both CR and LF and dropping empty entries handles CRLF output without blank
        // lines.
        string[] lines = output.Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in lines)
        {
            // Only lines that contain the marker text from offset 412 are parsed.
            if (!line.Contains(MemoryConverter.PublishGroup(412)))
            {
                continue;
            }

            string[] fields = line.Split(AddinLayout.PublishGroup(0), StringSplitOptions.RemoveEmptyEntries);
            // Field 0 must be an IP address and field 1 dash-separated hex, e.g. "00-1a-2b" gives
            // {0x00,0x1A,0x2B}. Any malformed marked line throws, and no list is returned.
            IPAddress prefixAddress = IPAddress.Parse(fields[0]);
            string macText = fields[1];
            string[] macParts = macText.Split(new char[1] { '-' });
            PhysicalAddress macAddress = new PhysicalAddress(Enumerable.ToArray(Enumerable.Select(macParts, (string x) => Convert.ToByte(x, 16))));
            EmulatorDesigner item = new EmulatorDesigner(prefixAddress, macAddress);
            list.Add(item);
        }

        return list;
    }
}
