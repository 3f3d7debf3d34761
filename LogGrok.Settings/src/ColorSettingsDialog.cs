/*
 * Metro window that edits colour rules, bound to the given view model, which is set before its
 * markup loads.
 */
namespace LogGrok.Settings
{
  /// <summary>
  /// Interaction logic for ColorSettingsDialog.xaml
  /// </summary>
  public partial class ColorSettingsDialog : MahApps.Metro.Controls.MetroWindow
  {
    public ColorSettingsDialog(ColorRulesViewModel colorRules)
    {
      DataContext = colorRules;
      InitializeComponent();
    }
  }
}
