using Utils;
using Newtonsoft.Json.Linq;
using Seldevel;
using Seldevel.Model;

namespace CoreLib
{
  public class NetworkSite
  {
    private int distance; // Number of hops away from this server
    private float latency; // The measured latency

    public NetworkSite(int distance, float latency)
    {
      Distance = distance;
      Latency = latency;
    }

    public int Distance
    {
      get
      {
        return distance;
      }

      set
      {
        distance = value;
      }
    }

    public float Latency
    {
      get
      {
        return latency;
      }

      set
      {
        latency = value;
      }
    }

    /// <summary>
    /// Two nulls match and a single null does not. Sites at different hop distances never match. At
    /// equal distances, the latency comparison within tolerance is left to DriveSet.PublishGroup.
    /// </summary>
    public static bool PublishGroup(NetworkSite first, NetworkSite second, float tolerance)
    {
      if (first == null && second == null) return true;
      if (first == null || second == null) return false;

      if (first.Distance == second.Distance)
      {
        return DriveSet.PublishGroup(first.Latency, second.Latency, tolerance);
      }
      else return false;
    }
  }

  public class AssemblyDesigner
  {
    public string colorInstance;

    public ViewScope pw;

    public bool px;
  }
}
