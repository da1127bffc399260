using System.Windows;

namespace ScomberWPF
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        // Set the URI to Startup
        // http://social.msdn.microsoft.com/Forums/ja-JP/wpf/thread/b8a7590e-2dd7-436d-ad3c-2f07fc9b1fae
    }
}
