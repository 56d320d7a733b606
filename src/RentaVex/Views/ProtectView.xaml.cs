/*
 * View code-behind whose only work is loading its XAML content.
 */
using System.Windows.Controls;

namespace RentaVex.Views
{
    public partial class ProtectView : UserControl
    {
        public ProtectView()
        {
            InitializeComponent();
        }
    }
}
