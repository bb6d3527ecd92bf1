using System.Windows;

namespace Doppler_Local_DF
{
    /// <summary>
    /// Lists the units the DopDFDiscover service serves on its pipe, polled by LocalViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new LocalViewModel();
        }
    }
}
