namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// The home page's widget: getting started, the reports or the navigator, as HomePageState says.
    /// </summary>
    public partial class HomePageWidget
    {
        public HomePageWidget()
        {
            InitializeComponent();
        }
    }
}
