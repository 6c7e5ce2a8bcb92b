using Utils;

namespace CoreLib
{
    /// <summary>
    /// This only holds a Frozen flag that callers can set and read. Nothing here enforces it.
    /// </summary>
    public class AssemblyInvoker
    {
        public AssemblyInvoker() { }
        
        private bool frozen;
        public bool Frozen {
            get { return frozen; }
            set { frozen = value; }
        }
    }
}
