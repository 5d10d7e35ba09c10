using System.Windows;

namespace IDE_Buddy_WPF
{
    public partial class App : Application
    {
    }
}
