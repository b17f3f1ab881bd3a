/*
 * Lists the three results a settings pane callback can report, with explicit integer values 0 to
 * 2.
 */
namespace CanisterUI.ViewModels;

public enum SettingsPaneCallbackResult
{
    SETTINGS_CLOSED = 0,
    LICENSE_DEACTIVATED = 1,
    LICENSE_ACTIVATED = 2,
}
