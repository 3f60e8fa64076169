using System.Windows;

namespace client
{
    public partial class App : Application
    {
    }
}
