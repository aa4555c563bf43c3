/*
 * Backup rules view code-behind; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace ProjectSaver.Views;

public partial class BackupRulesView : System.Windows.Controls.UserControl
{
    public BackupRulesView()
    {
        InitializeComponent();
    }
}
