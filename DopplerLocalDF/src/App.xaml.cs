using System.Windows;

namespace Doppler_Local_DF
{
    public partial class App : Application
    {
    }
}
