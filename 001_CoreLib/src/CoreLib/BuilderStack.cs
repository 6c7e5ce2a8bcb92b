/*
 * Clears the caller's nullable BigInteger through the reference, so it holds no value afterwards.
 */
using System.Dynamic;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
  sealed class BuilderStack
  {
    internal static void PublishGroup(ref System.Numerics.BigInteger? colorInstance) => colorInstance = default;
  }
}
