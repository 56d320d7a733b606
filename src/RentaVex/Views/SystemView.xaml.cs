/*
 * Code-behind for a view; construction only initializes its XAML components.
 */
using System.Windows.Controls;

namespace RentaVex.Views
{
    public partial class SystemView : UserControl
    {
        public SystemView()
        {
            InitializeComponent();
        }
    }
}
