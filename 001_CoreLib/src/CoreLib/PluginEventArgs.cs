namespace CoreLib;

using System;
using System.Text;
using System.IO;

/// <summary>
/// Arugments for PluginEvent.
/// </summary>
public class PluginEventArgs
{
    /// <summary>
    /// The data being received
    /// </summary>
    public System.Text.StringBuilder Data { get; private set; } = new System.Text.StringBuilder();

    /// <summary>
    /// Where the terminal data was received
    /// </summary>
    public int CursorRow { get; private set; } = 0;

    /// <summary>
    /// Where the terminal data was received
    /// </summary>
    public int CursorCol { get; private set; } = 0;

    /// <summary>
    /// Starts a new line if the current one has content, then appends the text if given.
    /// </summary>
    public void PublishGroup(string text = null)
    {
        // CursorCol counts items on the current line, so an empty line is never ended and repeated
        // calls add no blank lines.
        if (CursorCol > 0)
        {
            Data.Append(Environment.NewLine);
            CursorRow++;
            CursorCol = 0;
        }

        if (text != null)
        {
            QuoteDrive(text);
        }
    }

    /// <summary>
    /// Appends the text to the current line.
    /// </summary>
    public void QuoteDrive(string text)
    {
        if (CursorCol > 0)
        {
            // A separator goes only between items on the same line, never before the first one.
            Data.Append(ViewTree.PublishGroup(214));
        }

        Data.Append(text);
        CursorCol++;
    }

    /// <summary>
    /// Returns the collected data.
    /// </summary>
    public override string ToString()
    {
        return Data.ToString();
    }

    /// <summary>
    /// Writes the collected data to the stream.
    /// </summary>
    public void NavigateControl(Stream stream)
    {
        // PPCore is a UTF-8 software
        // http://tldp.org/LDP/LG/issue18/fischer.html
        using var writer = new StreamWriter(stream, Encoding.UTF8);
        // The writer is disposed at the end of this method, which also closes the caller's stream.
        writer.Write(Data);
    }
}
