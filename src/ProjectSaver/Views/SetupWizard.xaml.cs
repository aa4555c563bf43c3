/*
 * Modal setup dialog driven by SetupWizardViewModel. It closes with DialogResult true when the
 * view model raises Finished, and false from the close button. Step indicator toggles are kept in
 * sync by listening for CurrentStep or IsStep property changes.
 */
using ProjectSaver.Services;
using ProjectSaver.ViewModels;
using System.Windows;

namespace ProjectSaver.Views;

public partial class SetupWizard : Window
{
    private readonly SetupWizardViewModel _viewModel;

    public SetupWizard(ConfigService configService)
    {
        InitializeComponent();
        _viewModel = new SetupWizardViewModel(configService);
        DataContext = _viewModel;

        // Setting DialogResult to true makes ShowDialog report that setup finished.
        _viewModel.Finished += () =>
        {
            DialogResult = true;
            Close();
        };

        _viewModel.PropertyChanged += (_, e) =>
        {
            // Only step-related property changes refresh the indicators; others are ignored.
            if (e.PropertyName?.StartsWith("IsStep") == true || e.PropertyName == nameof(SetupWizardViewModel.CurrentStep))
            {
                UpdateStepIndicators();
            }
        };
    }

    private void UpdateStepIndicators()
    {
        // The indicators are cumulative. For example, with CurrentStep at 2, Step0 through Step2
        // are checked and Step3 and Step4 are not.
        Step0.IsChecked = _viewModel.CurrentStep >= 0;
        Step1.IsChecked = _viewModel.CurrentStep >= 1;
        Step2.IsChecked = _viewModel.CurrentStep >= 2;
        Step3.IsChecked = _viewModel.CurrentStep >= 3;
        Step4.IsChecked = _viewModel.CurrentStep >= 4;
    }

    private void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            DragMove();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // A false DialogResult tells the caller that the wizard was dismissed without finishing.
        DialogResult = false;
        Close();
    }
}
