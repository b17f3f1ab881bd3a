// Stand-in for the maker's shared library: user-interface helpers.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace FenleNex.Win.SharedDependencies.Utilities.UserInterface;

public static class UIHelper
{
    /// <summary>
    /// Hands the keyboard focus from the element to its nearest focusable parent; without one the
    /// keyboard focus is cleared.
    /// </summary>
    public static void SetFocusToParent(FrameworkElement element)
    {
        var parent = VisualTreeHelper.GetParent(element);
        while (parent != null && !(parent is UIElement { Focusable: true }))
        {
            parent = VisualTreeHelper.GetParent(parent);
        }

        if (parent is UIElement focusable)
        {
            focusable.Focus();
        }
        else
        {
            Keyboard.ClearFocus();
        }
    }
}
