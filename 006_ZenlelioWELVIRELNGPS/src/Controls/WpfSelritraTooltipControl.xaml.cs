namespace Zenlelio.WELVIREL.NGPS.Controls
{
  using System.ComponentModel;
  using System.Windows.Controls;
  using System.Windows.Media;

  using Zenlelio.WELVIREL.Globals;
  using Zenlelio.WELVIREL.NGPS.Globals;

  /// <summary>
  /// Interaction logic for WpfSelritraTooltipControl.xaml.
  /// </summary>
  public partial class WpfSelritraTooltipControl : INotifyPropertyChanged
  {
    private bool _Selected;
    private System.Windows.HorizontalAlignment _InfoPointHorizontalAlignment;
    private System.Windows.VerticalAlignment _InfoPointVerticalAlignment;

    /// <summary>
    /// Initializes a new instance of the <see cref="WpfSelritraTooltipControl"/> class.
    /// </summary>
    public WpfSelritraTooltipControl()
    {
      this.InitializeComponent();
    }

    #region Public Properties

    /// <summary>
    /// Property Horizontal Arrow Alignment
    /// </summary>
    public System.Windows.HorizontalAlignment InfoPointHorizontalAlignment
    {
      get
      {
        return this._InfoPointHorizontalAlignment;
      }
      set
      {
        this._InfoPointHorizontalAlignment = value;

        this.OnChanged("InfoPointHorizontalAlignment");
      }
    }

    /// <summary>
    /// Property Vertical Arrow Alignment
    /// </summary>
    public System.Windows.VerticalAlignment InfoPointVerticalAlignment
    {
      get
      {
        return this._InfoPointVerticalAlignment;
      }

      set
      {
        this._InfoPointVerticalAlignment = value;

        this.OnChanged("InfoPointVerticalAlignment");
      }
    }

    /// <summary>
    /// Property for Mark-state
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return this._Selected;
      }

      set
      {
        this._Selected = value;

        this.OnChanged("IsSelected");
      }
    }

    /// <summary>
    /// Gets or sets the Icon.
    /// </summary>
    public ImageSource Icon
    {
      get { return this.IconImage.Source; }
      set
      {
        this.IconImage.Source = value;
        // Raises IconImageVisibility instead of Icon because that is the property the XAML binds.
        // Without it, the image would keep its old visibility.
        this.OnChanged("IconImageVisibility");
      }
    }

    /// <summary>
    /// Gets the visibility of Icon <see cref="Image"/>.
    /// </summary>
    public System.Windows.Visibility IconImageVisibility
    {
      get
      {
        // With no icon the image is Hidden rather than Collapsed. The detail text, by contrast,
        // collapses.
        return this.IconImage.Source == null ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
      }
    }

    /// <summary>
    /// Gets or sets the detail text.
    /// </summary>
    public string DetailText
    {
      get { return this.TooltipDetailText.Text; }
      set
      {
        this.TooltipDetailText.Text = value;
        // Notifies DetailTextVisibility so the detail line appears or collapses when the text
        // changes.
        this.OnChanged("DetailTextVisibility");
      }
    }

    /// <summary>
    /// Gets the visibility of <see cref="TooltipDetailText"/>.
    /// </summary>
    public System.Windows.Visibility DetailTextVisibility
    {
      get
      {
        // Null and empty text both collapse the detail line, so it takes no space.
        return string.IsNullOrEmpty(this.TooltipDetailText.Text) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
      }
    }

    /// <summary>
    /// Gets the radius.
    /// </summary>
    public double LargeRadius
    {
      get
      {
        // Converted to device units by multiplying the length in inches by DpiX. It is computed on
        // every read and never cached.
        return Globals.DpiX * new UnitValue(2.5, PageUnit.Mm).AsInch;
      }
    }

    /// <summary>
    /// Gets the radius.
    /// </summary>
    public double SmallRadius
    {
      get
      {
        return Globals.DpiX * new UnitValue(0.2, PageUnit.Mm).AsInch;
      }
    }

    /// <summary>
    /// Gets the radius.
    /// </summary>
    public double SelectedRadius
    {
      get
      {
        return Globals.DpiX * new UnitValue(1.0, PageUnit.Mm).AsInch;
      }
    }

    /// <summary>
    /// Gets the <see cref="System.Windows.Thickness"/> of the text box.
    /// </summary>
    public System.Windows.Thickness TextBoxMargin
    {
      get
      {
        // Keeps the text 15 units plus LargeRadius away from each side. Top is 5 and bottom is 0.
        // No change notification is raised, so a DPI change is not pushed to the binding.
        return new System.Windows.Thickness(15 + this.LargeRadius, 5, 15 + this.LargeRadius, 0);
      }
    }
    #endregion
    #region INotifyPropertyChanged implementation

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The property name must match the binding path exactly, or the UI will not refresh.
    /// </summary>
    private void OnChanged(string propertyName)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
