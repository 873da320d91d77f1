/*
 * Builds the main tabbed page, styles its tab bar for Android, and stores the instance in
 * App.RefMainTabGroup.
 */
namespace MitaTo.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : Xamarin.Forms.TabbedPage {
        
        public MainPage() {
            InitializeComponent();
            // Android platform-specific settings turn off swiping between tabs, move the tabs to
            // the bottom and make tab items white. Other platforms ignore these calls.
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false).SetToolbarPlacement(ToolbarPlacement.Bottom).SetBarItemColor(Color.White).SetBarSelectedItemColor(Color.White);
            // Bar colors are set only on Android, so other platforms keep their defaults.
            if (Device.RuntimePlatform == Device.Android) {
                this.BarTextColor = Color.White;
                this.BarBackgroundColor = Color.FromHex("#316C8C");
            }
            App.RefMainTabGroup = this;
        }
    }
}
