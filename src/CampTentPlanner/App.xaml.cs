using System.Windows;

namespace CampTentPlanner
{
    public partial class App : Application
    {
    }
}
