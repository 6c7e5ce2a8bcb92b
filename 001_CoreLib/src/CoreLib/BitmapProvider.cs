using Remoting;
using Seldevel.Controller;

namespace CoreLib
{
    public partial class BitmapProvider : RemotableService
    {
        public BitmapProvider() : base(null, "Collector", false) { }
    }
}
