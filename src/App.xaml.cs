using System.Windows;

namespace SupportCollector
{
    public partial class App : Application
    {
    }
}
