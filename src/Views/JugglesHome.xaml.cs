/*
 * Shows a list of three juggling modes and opens a page for the one the user picks. The
 * constructor fills BtnList, binds it to list_view with a row template, and wires two handlers.
 * ItemSelected chooses the page to push from the item's Id. ItemTapped clears the selection
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;

namespace MitaTo.Views
{
    public partial class JugglesHome : ContentPage
    {
        /// <summary>
        /// The row data, which also serves as list_view's ItemsSource. Each item's Id decides which
        /// branch of the selection handler runs.
        /// </summary>
        public List<JuggleHomeBtns> BtnList;
        public JugglesHome()
        {
            InitializeComponent();
            this.BackgroundColor = Color.FromHex("#193c46");
            NavigationPage.SetBackButtonTitle(this, "");
            
            BtnList = new List<JuggleHomeBtns>
            {
                new JuggleHomeBtns  
                {
                    // Id 1 sets no PageT, because the selection handler builds a new GoJuggle page
                    // for this Id instead.
                    Id = 1,
                    Title = "Practice",
                    Description = "Practice your skills and see\nhow many juggles you can make",
                    T_align = "End",
                    TargetPage = "JugglesPractice",
                    IMG_url = "JuggleHomePractice",
                },
                new JuggleHomeBtns  
                {
                    Id = 2,
                    Title = "Single Battle",
                    Description = "Challenge one of your friends",
                    T_align = "Start",
                    TargetPage = "JugglesSingleBattle",
                    IMG_url = "JuggleHomeSingle",
                    PageT = new JugglesSingleBattle()
                },
                new JuggleHomeBtns  
                {
                    Id = 3,
                    Title = "Royal Battle",
                    Description = "Create a challenge with a group of friends",
                    T_align = "End",
                    TargetPage = "JugglesRoyalBattle",
                    IMG_url = "JuggleHomeRoyal",
                    PageT = new JugglesRoyalBattle()
                }
            };

            DataTemplate template = new DataTemplate(() =>
            {
                return new ViewCell
                {
                    View = new ViewsPart.JuggleHomeRow()
                };

            });
            list_view.ItemTemplate = template;
            // Row height follows screen width. For example, a width of 375 gives 375 × 0.436 =
            // 163.5, which the int cast truncates to 163.
            list_view.RowHeight = (int)(App.ScreenWidth * 0.436);
            list_view.ItemsSource = BtnList;

            list_view.ItemSelected += (sender, e) => {

                if (e.SelectedItem == null)
                    return; //ItemSelected is called on deselection, which results in SelectedItem being set to null

                JuggleHomeBtns SelectedItem = e.SelectedItem as JuggleHomeBtns;
                // Id 0 is ignored. No item built above uses it.
                if (SelectedItem.Id == 0)
                    return;
                else if (SelectedItem.Id == 1)
                {
                    GoJuggle p = new GoJuggle("GO PRACTICE");
                    Navigation.PushAsync(p);
                }
                else{
                    // Any Id other than 0 or 1 pushes the page stored on the item. That page is
                    // created once in this constructor.
                    ContentPage p = SelectedItem.PageT;
                    Navigation.PushAsync(p);
                   }
               
            };

            list_view.ItemTapped += (sender, e) => {
                // Setting SelectedItem to null raises ItemSelected again with a null item, which
                // that handler returns on. Clearing it also lets the same row be picked a second
                // time.
                if (e.Item == null)
                    return;
                ((ListView)sender).SelectedItem = null;
            };
        }
    }
}
