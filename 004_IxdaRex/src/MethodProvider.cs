using System;
using System.Net;

namespace IxdaRex;

/// <summary>
/// Key made of a process id and an address.
/// </summary>
public class MethodProvider : IEquatable<MethodProvider>
{
    private readonly int processId;

    private readonly IPAddress ip;

    private readonly int hashCode;

    public MethodProvider(int processId, IPAddress ip)
    {
        this.processId = processId;
        this.ip = ip;
        // Both fields are readonly, so the hash is computed once and stays consistent with Equals.
        hashCode = Tuple.Create(processId, ip).GetHashCode();
    }

    public MethodProvider(IProcessConnection site)
        : this(site.ProcessID, site.IP)
    {
    }

    public int ProcessID => processId;

    public IPAddress IP => ip;

    public override int GetHashCode()
    {
        return hashCode;
    }

    public override bool Equals(object obj)
    {
        return Equals(ReferenceInvoker.PublishGroup(obj));
    }

    public bool Equals(MethodProvider other)
    {
        if (other != null && other.ProcessID == ProcessID)
        {
            return other.IP.Equals(IP);
        }

        return false;
    }
}
