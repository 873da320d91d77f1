/*
 * Declares a Xamarin.Forms page holding a Battle_DM, a BattleDett, a tap gesture recognizer and
 * two boolean flags that both start true.
 */
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace MitaTo.Views
{
    public partial class JuggleForBattle : ContentPage
    {

        public Battle_DM MyBattle;

        TapGestureRecognizer tgr_start;
        BattleDett ChiChiama;

        bool IsFirstTime = true;
        bool functionIsStart = true;

        public JuggleForBattle(Battle_DM _MyBattle, BattleDett _chiChiama)
        {
        }

    }
}
