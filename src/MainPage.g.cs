namespace WinMetroRunner
{
    /// <summary>
    /// The XAML-generated half of MainPage: a field for each x:Name of MainPage.xaml.
    /// </summary>
    partial class MainPage : global::Windows.UI.Xaml.Controls.Page
    {
        private global::Windows.UI.Xaml.Controls.AppBar BottomAppBar1;
        private global::Windows.UI.Xaml.Controls.StackPanel LeftPanel;
        private global::Windows.UI.Xaml.Controls.StackPanel RightPanel;
        private global::Windows.UI.Xaml.Controls.SwapChainBackgroundPanel DXSwapChainPanel;
        private global::Windows.UI.Xaml.Controls.StackPanel MessageDialog;
        private global::Windows.UI.Xaml.Controls.TextBlock MessageTitle;
        private global::Windows.UI.Xaml.Controls.TextBlock MessageBody;
        private global::Windows.UI.Xaml.Controls.StackPanel LoginDialog;
        private global::Windows.UI.Xaml.Controls.TextBox LoginUserName;
        private global::Windows.UI.Xaml.Controls.TextBox LoginPassowrd;
        private global::Windows.UI.Xaml.Controls.StackPanel QuestionDialog;
        private global::Windows.UI.Xaml.Controls.TextBlock QuestionTitle;
        private global::Windows.UI.Xaml.Controls.StackPanel InputDialog;
        private global::Windows.UI.Xaml.Controls.TextBlock InputTitle;
        private global::Windows.UI.Xaml.Controls.TextBox InputTextBox;
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///MainPage.xaml"));

            BottomAppBar1 = (global::Windows.UI.Xaml.Controls.AppBar)this.FindName("BottomAppBar1");
            LeftPanel = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("LeftPanel");
            RightPanel = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("RightPanel");
            DXSwapChainPanel = (global::Windows.UI.Xaml.Controls.SwapChainBackgroundPanel)this.FindName("DXSwapChainPanel");
            MessageDialog = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("MessageDialog");
            MessageTitle = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("MessageTitle");
            MessageBody = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("MessageBody");
            LoginDialog = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("LoginDialog");
            LoginUserName = (global::Windows.UI.Xaml.Controls.TextBox)this.FindName("LoginUserName");
            LoginPassowrd = (global::Windows.UI.Xaml.Controls.TextBox)this.FindName("LoginPassowrd");
            QuestionDialog = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("QuestionDialog");
            QuestionTitle = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("QuestionTitle");
            InputDialog = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("InputDialog");
            InputTitle = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("InputTitle");
            InputTextBox = (global::Windows.UI.Xaml.Controls.TextBox)this.FindName("InputTextBox");
        }
    }
}
