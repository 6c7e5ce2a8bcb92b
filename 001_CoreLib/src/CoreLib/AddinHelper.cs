/*
 * Builds a BitmapTable of column definitions for one grid type. It starts from a fixed base list
 * and adds ProjectLoader, plus any registered extra columns, only under a Professional license,
 * with MenuLoader last. It then keeps the columns whose GridType contains the requested flags. The
 * static colorInstance list is filled through NavigateControl. FindXmlFile clears that list, runs
 * the caller's action (which can register columns again) and then raises PublishGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Licensing;

namespace CoreLib
{
    public static class AddinHelper
    {
        public static event Action PublishGroup;

        public static readonly List<ActionStream> colorInstance = new List<ActionStream>();


        public static BitmapTable QuoteDrive(AspectToken gridType, LicenseStatusMode licenseMode,
            bool aspectOptionsVisible = false, HostStatDefCollection statDefs = null)
        {
            // List order is the column order, because the filter at the end keeps insertion order.
            var tcp = new List<ColumnDef>
            {
                new MenuSite(gridType),
                new FunctionDesigner(),
                new PluginFactory(),
                new DriveSerializer(),
                new NetworkTree(),
                new AspectOptions { Visible = aspectOptionsVisible },
                new BitmapEventArgs(),
                new BookmarkEditor(),
                new PcitureHelper(),
                new PackageEditor(),
                new GroupEditor(),
            };
            if (licenseMode == LicenseStatusMode.Professional)
            {
                tcp.Add(new ProjectLoader());
            }
            tcp.Add(new FileCollection());
            tcp.Add(new FunctionDictionary());

            var navigator = new BitmapTable();
            if (colorInstance != null){
                // The extra columns land after FunctionDictionary and before MenuLoader.
                if (licenseMode.HasFlag(LicenseStatusMode.Professional))
                {
                    tcp.AddRange(colorInstance);
                }
            }

            tcp.Add(new MenuLoader());

            // HasFlag needs every bit of gridType to be set. If gridType carries two flags, a
            // column marked with only one of them is left out.
            navigator.AddRange(tcp.Where(manager => manager.GridType.HasFlag(gridType)));

            if (statDefs != null)
            {
                navigator.StatDefs = statDefs;
            }

            return navigator;
        }

        public static void NavigateControl(ActionStream addin)
        {
            AddinHelper.colorInstance.Add(addin);
        }

        public static void AllocateFile()
        {
            colorInstance.Clear();
        }


        public static void FindXmlFile(System.Action action)
        {
            // Clearing first means columns from an earlier registration don't stay behind when the
            // action runs.
            AllocateFile();
            action();
            // The handler is copied to a local, so a subscriber removed between the null check and
            // the call can't cause a null call.
            System.Action handler = PublishGroup;
            if (handler != null) handler();
        }
    }
}
