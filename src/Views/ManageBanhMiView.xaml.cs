/*
 * Code-behind for the ManageBanhMiView user control, which loads its XAML-defined layout when it
 * is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteRix.Views
{
    /// <summary>
    /// Interaction logic for ManageBanhMiView.xaml
    /// </summary>
    public partial class ManageBanhMiView : UserControl
    {
        public ManageBanhMiView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
