/*
 * Mutable value type holding four public double fields, each zero by default.
 */
namespace CoreLib
{
    public struct ControlSerializer
    {
        public double colorInstance;
        public double nextAddress;
        public double rootNode;
        public double nameAvailable;
    }
}
