using System.Windows;
using DevExpress.Mvvm.POCO;
using SupportCollector.Helper;

namespace SupportCollector
{
    public partial class App : Application
    {
    }
}
