/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ProjectSaver.Views;

public partial class LogsView : UserControl
{
    public LogsView()
    {
        InitializeComponent();
    }
}
