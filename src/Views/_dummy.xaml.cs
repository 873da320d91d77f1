/*
 * Content page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class _dummy : ContentPage
    {
        public _dummy()
        {
            // Builds the controls declared in the paired XAML.
            InitializeComponent();
        }
    }
}
