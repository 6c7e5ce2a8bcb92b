/*
 * Alert condition holding only a MOS setting. Its start and stop steps do nothing, and it has no
 * NewSample override, so sample handling is whatever AlertCondition provides.
 */
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    public class MOSCondition: AlertCondition
    {
        public MOSCondition()
        {
        }

        public override string TypeID => "MOSCondition";

        public override string TypeName => "Mean Opinion Score";

        [Setting]
        public float MOS { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }
    }
}
