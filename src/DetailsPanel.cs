public sealed partial class DetailsPanel : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Creates the labels and copy buttons and lays them out.
    /// </summary>
    public DetailsPanel()
    {
        InitializeComponent();
    }
}
