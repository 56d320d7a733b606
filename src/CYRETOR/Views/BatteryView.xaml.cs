/*
 * Code-behind whose constructor only loads the view's XAML-declared content.
 */
namespace CYRETOR.Views
{
    public partial class BatteryView : RentaVex.DXUserControl
    {
        public BatteryView()
        {
            InitializeComponent();
        }
    }
}
