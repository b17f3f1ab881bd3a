namespace CanisterUI.ViewModels;

/// <summary>
/// The settings pane's tabs, in the order of its TabControl (TabIndex is the value as int).
/// </summary>
public enum SettingsTab
{
    General = 0,
    Connect = 1,
    License = 2,
}
