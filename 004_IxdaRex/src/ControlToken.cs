using System.Runtime;
using System.Windows;
using CoreLib;

namespace IxdaRex
{
    /// <summary>
    /// Adds nothing to ComponentOptions; it only forwards to the base constructor.
    /// </summary>
    public class ControlToken : ComponentOptions
    {
        public ControlToken()
            : base()
        {
        }
    }
}
