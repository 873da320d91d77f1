/*
 * Shows the current user's achievements as HTML in a WebView under a native header, and registers
 * itself on App._root as AchievWin when constructed. The constructor applies the BluScuro
 * background resource, creates the WebView, fills it through ResettaHtml, and then lays out the
 * header, divider and WebView. ResettaHtml is public and rebuilds the source from
 * App.local_userObj.htmlAchievements. When that string is null or empty, it falls back to a
 * built-in not-found page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MitaTo.Views
{
    public class TempWebViewAchiev : ContentPage
    {
        WebView web;
        public TempWebViewAchiev()
        {
            // Registered before any other setup, so App._root refers to this page even if a later
            // step in the constructor throws.
            App._root.AchievWin = this;
            this.BackgroundColor = (Color)App.Resou["BluScuro"];

            web = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            // Must follow the creation of web, because ResettaHtml assigns web.Source.
            ResettaHtml();

            string _ff = "Oswald-Regular";

            if (Device.RuntimePlatform == "Android")
            {
                _ff = "Oswald-Regular.ttf#Oswald";
            }

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                    new StackLayout{
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = 55,
                        BackgroundColor = Color.FromHex("#316c8c"),
                        Children = {
                            new Label { Text = "1 OUT OF 3 COMPLETED", TextColor = Color.White, FontFamily = _ff, FontSize = 20,VerticalOptions=LayoutOptions.Center,HorizontalOptions=LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center,VerticalTextAlignment=TextAlignment.Center
                            }
                        }
                    },
                    new BoxView { VerticalOptions = LayoutOptions.Start,HorizontalOptions = LayoutOptions.FillAndExpand,HeightRequest = 1, BackgroundColor=Color.FromHex("#0d2028") },
                    web }
            };
        }

        /// <summary>
        /// Builds a fresh HtmlWebViewSource on each call and replaces web.Source with it, so
        /// calling it again shows the latest htmlAchievements. Any exception inside the try, such
        /// as one from App.local_userObj being null, is caught, and web then keeps its previous
        /// source.
        /// </summary>
        public void ResettaHtml()
        {
            var source = new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get()
            };

            try
            {
                if (!string.IsNullOrEmpty(App.local_userObj.htmlAchievements))
                {
                    source.Html = App.local_userObj.htmlAchievements;
                }
                else
                {
                    source.Html = @"
<!DOCTYPE html>
<html lang='IT'>
<head>
<meta charset='utf-8'>
<meta name='viewport' content='width=device-width, initial-scale=1.0'>
<meta name='apple-mobile-web-app-capable' content='yes' />  
<link href='https://fonts.googleapis.com/css?family=Oswald' rel='stylesheet'>       
<title>mitato</title>
<link rel='stylesheet' type='text/css' href='style/main.css'>
</head>
<body>
<div id='app'>  
<h1>ACHIEVEMENTS NOT FOUND</h1>
</div>
</body>
</html>             
";
                }
                web.Source = source;
            }
            catch (Exception)
            {
            }
        }
    }
}
