/*
 * Dashboard view code-behind that only loads its XAML-defined layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace ProjectSaver.Views;

public partial class DashboardView : System.Windows.Controls.UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
