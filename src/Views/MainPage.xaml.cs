namespace MitaTo.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MainPage : global::Xamarin.Forms.TabbedPage {
        
        public MainPage() {
            this.InitializeComponent();
            this.On<global::Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false).SetToolbarPlacement(ToolbarPlacement.Bottom).SetBarItemColor(Color.White).SetBarSelectedItemColor(Color.White);
            if ((Xamarin.Forms.Device.RuntimePlatform == "Android")) {
                this.BarTextColor = Color.White;
                this.BarBackgroundColor = Color.FromHex("#316C8C");
            }
            App.RefMainTabGroup = this;
        }
    }
}
