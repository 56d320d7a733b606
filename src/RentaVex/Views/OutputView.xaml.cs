/*
 * Code-behind that only builds this view's XAML-declared content on construction.
 */
using System.Windows.Controls;

namespace RentaVex.Views
{
    public partial class OutputView : UserControl
    {
        public OutputView()
        {
            InitializeComponent();
        }
    }
}
