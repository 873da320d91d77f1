using System;
using MitaTo;
using PhoneStandIn;
using Xamarin.Forms;

namespace Host
{
    /// <summary>
    /// The start: what the phone's platform code does (Forms.Init, its services, the screen size),
    /// then new App() on the screen and the console until quit.
    /// </summary>
    public static class Program
    {
        public static App Start()
        {
            Phone.Init();
            // A phone screen of 1080 x 1920 pixels at density 3.
            App.ScreenWidth = 360;
            App.ScreenHeight = 640;
            DependencyService.Register<IBaseUrl, BaseUrl>();
            return (App)Phone.Start(() => new App());
        }

        public static void Main()
        {
            Start();
            Phone.Console(Console.In);
        }
    }

    /// <summary>
    /// The platform's base address of the local web files: the program's own folder.
    /// </summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get() => new Uri(AppContext.BaseDirectory).AbsoluteUri;
    }
}
