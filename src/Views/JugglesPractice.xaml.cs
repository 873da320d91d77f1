/*
 * A Xamarin.Forms page whose XAML is compiled at build time; its constructor only builds the page
 * from that markup.
 */
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Xamarin.Forms.Xaml;
using System.Timers;

namespace MitaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JugglesPractice : ContentPage
    {
        bool IsFirstTime = true;
        TapGestureRecognizer tgr_start;
        bool functionIsStart = true;


        public JugglesPractice(string _title)
        {
            // This must run before any code touches elements named in the XAML, since it creates
            // them.
            InitializeComponent();

        }
    }
}
