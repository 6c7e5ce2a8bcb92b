/*
 * Wraps a GridViewColumn whose header, tooltip and width come from a ColumnDef. Its visibility is
 * simply whether it sits in the column collection it was built with. The constructor adds the
 * column at once, so it starts out visible. Visible and InsertToPosition then move it in and out
 * of that collection, and VisibilityChanged is raised after each change.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CoreLib;
using Utils;

namespace IxdaRex
{
  public class PackageSerializer : GridViewColumn
  {
    /// <summary>
    /// Lower bound used by the constructor's width check when Width is NaN or smaller than this
    /// value.
    /// </summary>
    public double MinWidth = 10.0;
    private GridViewColumnCollection parent;
    private MenuItem menuItem;
    public string Binding;
    public ColumnDef Definition;

    public string Name
    {
      get
      {
        return this.Header.asGridViewColumnHeader().Content.ToString();
      }
      set
      {
        this.Header.asGridViewColumnHeader().Content = (object) value;
      }
    }

    public string Tooltip
    {
      get
      {
        object toolTip = this.Header.asGridViewColumnHeader().ToolTip;
        return toolTip == null ? (string) null : toolTip.ToString();
      }
      set
      {
        this.Header.asGridViewColumnHeader().ToolTip = (object) value;
      }
    }

    public PackageSerializer(GridViewColumnCollection collection, ColumnDef setting)
    {
      collection.Add((GridViewColumn) this);
      this.Header = (object) new GridViewColumnHeader()
      {
        Content = (object) setting.Caption
      };
      if ((double.IsNaN(this.Width) || this.Width < this.MinWidth))
        this.Width = this.MinWidth;
      // Tooltip reads and writes through Header, so it can only be set after the header above
      // exists.
      this.Tooltip = setting.Hint;
      // The final width is setting.NavigateControl converted to double.
      this.Width = (double) setting.NavigateControl;
      this.Definition = setting;
      this.parent = collection;
    }

    public event Action<PackageSerializer> VisibilityChanged;

    public void InsertToPosition(int position)
    {
      // Removing the column first keeps it from being in the collection twice. Position is counted
      // after that removal: for columns [this, A, B], InsertToPosition(2) yields [A, B, this].
      // When the column was already visible, subscribers see VisibilityChanged twice.
      if (this.Visible)
        this.Visible = false;
      this.parent.Insert(position, (GridViewColumn) this);
      Action<PackageSerializer> visibilityChanged = this.VisibilityChanged;
      if (visibilityChanged == null)
        return;
      visibilityChanged(this);
    }

    public bool Visible
    {
      get
      {
        return this.parent.Contains((GridViewColumn) this);
      }
      set
      {
        if (value && !this.Visible)
        {
          // Shown columns go in at index 0. Setting Visible to the state it already has changes
          // nothing and raises no event.
          this.parent.Insert(0, (GridViewColumn) this);
          Action<PackageSerializer> visibilityChanged = this.VisibilityChanged;
          if (visibilityChanged == null)
            return;
          visibilityChanged(this);
        }
        else
        {
          if (value || !this.Visible)
            return;
          this.parent.Remove((GridViewColumn) this);
          Action<PackageSerializer> visibilityChanged = this.VisibilityChanged;
          if (visibilityChanged == null)
            return;
          visibilityChanged(this);
        }
      }
    }

    private double GetWidth(string text)
    {
      // Measures the text with a fresh TextBlock's default font settings and the current UI
      // culture, and returns only the formatted width.
      TextBlock textBlock = new TextBlock();
      FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, (Brush) Brushes.Black);
      return new Size(formattedText.Width, formattedText.Height).Width;
    }
  }
}
