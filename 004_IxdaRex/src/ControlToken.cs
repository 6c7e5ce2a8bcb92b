using System.Runtime;
using System.Windows;
using CoreLib;

namespace IxdaRex
{
    /// <summary>
    /// Adds nothing to ComponentOptions but an empty resource store; it only forwards to the base constructor.
    /// </summary>
    public class ControlToken : ComponentOptions
    {
        public ControlToken()
            : base()
        {
        }

        /// <summary>
        /// Holds no resource files; what it loads comes from its change listeners.
        /// </summary>
        public override byte[] AllocateFile(string asResName)
        {
            return null;
        }
    }
}
