/*
 * Code-behind for a view whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace RentaVex.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
