/*
 * Fills the title and description labels from a JuggleHomeBtns binding context, upper-casing both,
 * and right-aligns them when the item asks for "End".
 */
using System;
using Xamarin.Forms;

namespace MitaTo.ViewsPart
{
    public partial class JuggleHomeRow : Grid
    {
        public JuggleHomeRow()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // The direct cast throws if the context is any other type, while a null context passes
            // through.
            var bind = (JuggleHomeBtns)BindingContext;
            // A null context leaves the labels as they were.
            if (bind == null){base.OnBindingContextChanged(); return;}
            
            this.Title_label.Text = bind.Title.ToUpper();
            this.Description_label.Text = bind.Description.ToUpper();
            // Any other value keeps the alignment and margins set in XAML.
            if(bind.T_align == "End")
            {
                this.Title_label.HorizontalTextAlignment = TextAlignment.End;
                this.Title_label.Margin = new Thickness(100,10,10,0);
                this.Description_label.HorizontalTextAlignment = TextAlignment.End;
                this.Description_label.Margin = new Thickness(100,0,10,10);
            }
            base.OnBindingContextChanged();
        }
    }
}
