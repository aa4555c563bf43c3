/*
 * Archive view code-behind that only loads its XAML-defined layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace ProjectSaver.Views;

public partial class ArchiveView : System.Windows.Controls.UserControl
{
    public ArchiveView()
    {
        InitializeComponent();
    }
}
