/*
 * Bundles a settings object, a device record, an integer index and a long identifier as plain
 * settable properties with no logic.
 */
using Jint;
using Jint.Native;

namespace CoreLib {
    public class ControlConverter {
        public ControlConverter() {

        }


        #region -- Properties -------------------------------------------------
        public ComponentSettings Type { get; set; }
        public DeviceInfo Item { get; set; }
        public int Index { get; set; }
        public long SentinelID { get; set; }
        #endregion
    }
}
