/*
 * View code-behind; the constructor just initializes the XAML-defined components.
 */
using System.Windows.Controls;

namespace RentaVex.Views
{
    public partial class MultiChannelView : UserControl
    {
        public MultiChannelView()
        {
            InitializeComponent();
        }
    }
}
