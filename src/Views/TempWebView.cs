/*
 * Builds a fixed page that shows a friends list as inline HTML inside a WebView, beneath a native
 * title bar reading ADD FRIENDS. The constructor calls ApriWebView, which creates the WebView and
 * gives it an HTML source whose relative style and image paths resolve against the platform base
 * URL. It then picks a platform-specific font name for the title and sets Content to a vertical
 * stack of title bar, divider and WebView. Nothing is loaded at run time; every list entry is
 * written into the HTML string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    /// <summary>
    /// Page with no XAML; the whole visual tree is built in code when the page is constructed.
    /// </summary>
    public class TempWebView : ContentPage
    {
        /// <summary>
        /// Kept as a field so ApriWebView can create it first and then place the same instance as
        /// the last child of the page layout.
        /// </summary>
        WebView web;
        public TempWebView()
        {
            // All content is built here, so the page is fully populated before it is first shown.
            ApriWebView();
        }

        private void ApriWebView()
        {           
            // FillAndExpand on both axes lets the WebView take whatever height the 55-unit title
            // bar and the 1-unit divider leave free in the vertical stack.
            web = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            web.Source = new HtmlWebViewSource
             {          
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),                 
                Html = @"
<!DOCTYPE html>
<html lang='IT'>
<head>
    <meta charset='utf-8'>
    <meta name='viewport' content='width=device-width, initial-scale=1.0'>
    <meta name='apple-mobile-web-app-capable' content='yes'>
    <link href='https://fonts.googleapis.com/css?family=Oswald' rel='stylesheet' type='text/css'>
    <title>mitato</title>
    <link rel='stylesheet' type='text/css' href='style/main.css'>
</head>
<body>
    <div id='app'>
        <div id='lista' class='mainpage'>
            <!-- PAGE -->

            <div class='page home'>
                <div class='page_content'>
                    

                    <ul class='listview'>
                        <li>
                            <div class='user_img'><img src='style/picture.png'></div>

                            <div class='user_name'>
                                <h3>ALEX RIVERS</h3>

                                <p>Manchester City</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_rossa.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>

                        <li>
                            <div class='user_img'><img src='style/picture2.png'></div>

                            <div class='user_name'>
                                <h3>SAM TAYLOR</h3>

                                <p>Paris Saint-Germain</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_verde.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>

                        <li>
                            <div class='user_img'><img src='style/picture3.png'></div>

                            <div class='user_name'>
                                <h3>CHRIS LANE</h3>

                                <p>Inter F.C.</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_rossa.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>

                        <li>
                            <div class='user_img'><img src='style/picture4.png'></div>

                            <div class='user_name'>
                                <h3>JORDAN PRICE</h3>

                                <p>Juventus F.C.</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_rossa.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>

                        <li>
                            <div class='user_img'><img src='style/picture5.png'></div>

                            <div class='user_name'>
                                <h3>MORGAN HALE</h3>

                                <p>Bayern Monaco</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_verde.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>

                        <li>
                            <div class='user_img'><img src='style/picture6.png'></div>

                            <div class='user_name'>
                                <h3>JAMIE STONE</h3>

                                <p>A.S. Roma</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_verde.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>

                        <li>
                            <div class='user_img'><img src='style/picture2.png'></div>

                            <div class='user_name'>
                                <h3>CASEY WELLS</h3>

                                <p>Chelsea</p>
                            </div>

                            <div class='user_last_column'><img src='style/maglietta_rossa.png'></div>

                            <div class='myClear'>
                                &nbsp;
                            </div>
                        </li>
                    </ul>
                </div>
            </div><!-- FINE PAGE -->
        </div>
    </div>
 </body>
</html>
            
"
            };

            // Default font name, used as is on every platform other than Android.
            string _ff = "Oswald-Regular";

            // Android finds a custom font by its asset file and family name joined with '#', so
            // there the value becomes file#family; on iOS, for example, this branch is skipped and
            // the label gets Oswald-Regular.
            if (Device.RuntimePlatform == "Android")
            {
                _ff = "Oswald-Regular.ttf#Oswald";
            }

            // Spacing 0 keeps the title bar, the 1-unit divider and the WebView flush against each
            // other, with no gap between the three children.
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                    new StackLayout{
                        // Start with HeightRequest 55 keeps the title bar at a fixed height at the
                        // top instead of sharing the expanding space with the WebView.
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 55,
                        BackgroundColor = Color.FromHex("#316c8c"),
                        Children = {
                            new Label { Text = "ADD FRIENDS", TextColor = Color.White, FontFamily = _ff, FontSize = 20,VerticalOptions=LayoutOptions.Center,HorizontalOptions=LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center,VerticalTextAlignment=TextAlignment.Center
                            }
                        }
                    },
                    new BoxView { VerticalOptions = LayoutOptions.Start,HorizontalOptions = LayoutOptions.FillAndExpand,HeightRequest = 1, BackgroundColor=Color.FromHex("#0d2028") },
                    web }
            };
        }
    }
}
