/*
 * Code-behind for a clickable user control that hosts arbitrary InnerContent and a SourceItem
 * reference and reports two bubbling routed events. Remove is raised when its internal
 * _removeButton is clicked, and Click is raised on a left click anywhere on the control. The
 * content, the item and the delete-button flag are exposed as dependency properties so they can be
 * bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxdaRex
{
  /// <summary>
  /// Interaction logic for ReferenceAttribute.xaml
  /// </summary>
  public partial class ReferenceAttribute : UserControl
  {
    public ReferenceAttribute()
    {
      InitializeComponent();
      _removeButton.Click += _removeButton_Click;

      // Left clicks go through a BuilderInvoker whose CanExecute is always true, so every left
      // click on the control raises Click.
      this.InputBindings.Add(new MouseBinding(new BuilderInvoker()
      { CanExecuteDelegate = () => true, ExecuteDelegate = RaiseClick }, new MouseGesture(MouseAction.LeftClick)));
    }

    public static readonly DependencyProperty InnerContentProperty =
      DependencyProperty.Register("InnerContent", typeof(FrameworkElement), typeof(UIElement), new UIPropertyMetadata(defaultValue: null));

    public static readonly RoutedEvent RemoveEvent = EventManager.RegisterRoutedEvent(
      "Remove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UIElement));

    public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
      "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UIElement));

    public static readonly DependencyProperty SourceItemProperty =
      DependencyProperty.Register("SourceItem", typeof(object), typeof(UIElement));

    public static readonly DependencyProperty XDeleteButtonVisibleProperty =
      DependencyProperty.Register("XDeleteButtonVisible", typeof(bool), typeof(UIElement));

    public FrameworkElement InnerContent
    {
      get { return (FrameworkElement)GetValue(InnerContentProperty); }
      set { this.SetValue(InnerContentProperty, value); }
    }

    // Provide CLR accessors for the event
    public event RoutedEventHandler Remove
    {
      add { AddHandler(RemoveEvent, value); }
      remove { RemoveHandler(RemoveEvent, value); }
    }
    public event RoutedEventHandler Click
    {
      add { AddHandler(ClickEvent, value); }
      remove { RemoveHandler(ClickEvent, value); }
    }

    public object SourceItem
    {
      get { return GetValue(SourceItemProperty); }
      set { SetValue(SourceItemProperty, value); }
    }

    public bool XDeleteButtonVisible
    {
      get { return (bool)(GetValue(XDeleteButtonVisibleProperty)); }
      set { SetValue(XDeleteButtonVisibleProperty, value); }
    }

    void _removeButton_Click(object sender, RoutedEventArgs e)
    {
      // Marking the button's own Click as handled stops it from bubbling further. Remove is raised
      // by the control itself, so handlers receive this control as the source rather than the
      // inner button.
      e.Handled = true;
      RoutedEventArgs newEventArgs = new RoutedEventArgs(RemoveEvent);
      RaiseEvent(newEventArgs);
    }
    private void RaiseClick()
    {
      this.RaiseEvent(new RoutedEventArgs(ClickEvent));
    }
  }
}
