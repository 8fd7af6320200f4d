namespace RalmeRo.TransControls.CacheSet;
public partial class CacheSetWindow : SukiUI.Controls.SukiWindow
{
    public CacheSetWindow()
    {
        InitializeComponent();
        this.DataContext = new CacheSetViewModel(this);
    }
}
