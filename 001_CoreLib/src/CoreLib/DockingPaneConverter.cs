/*
 * Delegate receiving a summary unique ID together with a new name string.
 */
using System;

namespace CoreLib
{
    public delegate void DockingPaneConverter(String summaryUniqueID, String newName);

}
