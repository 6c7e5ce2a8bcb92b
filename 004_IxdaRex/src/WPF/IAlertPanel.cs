/*
 * Size, screen mapping, close, overlay and refresh members of an alert panel, plus a parent link
 * to chain panels.
 */
using System.Windows;

namespace IxdaRex.WPF
{
    public interface IAlertPanel
    {
        double Width { get; }

        double Height { get; }

        double ActualWidth { get; }

        double ActualHeight { get; }

        /// <summary>
        /// Maps a panel-relative point to screen coordinates.
        /// </summary>
        Point PointToScreen(Point point);

        void Close();

        void SetOverlay(object overlayWindow);

        AlertScriptedPage MetaCtrl { get; }

        IAlertPanel ParentPanel { get; }

        void Refresh();

        void ValidateFocus();
    }
}
