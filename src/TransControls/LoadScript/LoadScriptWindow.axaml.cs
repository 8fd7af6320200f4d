namespace RalmeRo.TransControls.LoadScript;

public partial class LoadScriptWindow : SukiUI.Controls.SukiWindow
{
    public LoadScriptWindow()
    {
        InitializeComponent();
        this.DataContext = new LoadScriptViewModel(this);
    }
}
