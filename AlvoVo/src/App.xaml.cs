using System.Windows;

namespace AlvoVo {
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
