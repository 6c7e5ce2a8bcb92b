/*
 * Interface whose one method returns an IList of EmulatorDesigner items.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public interface DockingPaneSettings
    {
        IList<EmulatorDesigner> PublishGroup();
    }
}
