// Stand-in for the maker's alert dialog: a small modal window with an image, a title, a
// description and up to two buttons, built fluently. A close button closes the window before its
// action runs.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenleNex.Win.SharedDependencies.UIComponents;

public class AlertDialog
{
    private readonly string _title;
    private readonly string _description;
    private Window _owner;
    private BitmapImage _image;
    private (string Text, Action Action, bool IsCloseButton)? _secondaryButton;
    private (string Text, Action Action, bool IsCloseButton)? _primaryButton;

    private AlertDialog(string title, string description)
    {
        _title = title;
        _description = description;
    }

    public static AlertDialog Create(string title, string description) => new(title, description);

    public AlertDialog WithOwner(Window owner)
    {
        _owner = owner;
        return this;
    }

    public AlertDialog WithImage(BitmapImage image)
    {
        _image = image;
        return this;
    }

    public AlertDialog WithSecondaryButton(string text, Action action = null, bool isCloseButton = true)
    {
        _secondaryButton = (text, action, isCloseButton);
        return this;
    }

    public AlertDialog WithPrimaryButton(string text, Action action = null, bool isCloseButton = true)
    {
        _primaryButton = (text, action, isCloseButton);
        return this;
    }

    public bool? ShowDialog()
    {
        var window = new Window
        {
            Title = _title,
            Owner = _owner,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = _owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
        };

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        AddButton(window, buttons, _secondaryButton, false);
        AddButton(window, buttons, _primaryButton, true);

        var content = new StackPanel { Margin = new Thickness(20), MaxWidth = 420 };
        if (_image != null)
        {
            content.Children.Add(new Image { Source = _image, Width = 64, Height = 64, Margin = new Thickness(0, 0, 0, 12) });
        }
        content.Children.Add(new TextBlock { Text = _title, FontWeight = FontWeights.Bold, FontSize = 16, TextWrapping = TextWrapping.Wrap });
        content.Children.Add(new TextBlock { Text = _description, Margin = new Thickness(0, 8, 0, 16), TextWrapping = TextWrapping.Wrap });
        content.Children.Add(buttons);
        window.Content = content;

        return window.ShowDialog();
    }

    private static void AddButton(Window window, StackPanel buttons, (string Text, Action Action, bool IsCloseButton)? button, bool isDefault)
    {
        if (button is not { } b)
        {
            return;
        }

        var control = new Button { Content = b.Text, IsDefault = isDefault, MinWidth = 90, Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(12, 4, 12, 4) };
        control.Click += (_, _) =>
        {
            if (b.IsCloseButton)
            {
                window.Close();
            }
            b.Action?.Invoke();
        };
        buttons.Children.Add(control);
    }
}
