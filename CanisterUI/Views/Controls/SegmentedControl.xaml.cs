using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CanisterUI.Helpers;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.LicenseController.License.Types;

namespace CanisterUI.Views.Controls;

public partial class SegmentedControl : UserControl
{
    public static readonly DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(SegmentedControl), 
            new PropertyMetadata(0, OnSelectedIndexChanged));

    public static readonly DependencyProperty Icon1Property =
        DependencyProperty.Register(nameof(Icon1), typeof(object), typeof(SegmentedControl));

    public static readonly DependencyProperty Icon2Property =
        DependencyProperty.Register(nameof(Icon2), typeof(object), typeof(SegmentedControl));

    public static readonly DependencyProperty Icon3Property =
        DependencyProperty.Register(nameof(Icon3), typeof(object), typeof(SegmentedControl));

    /// <summary>
    /// The command is assigned in the constructor, and OnSelectionChanged expects its parameter to
    /// be the option's index written as a string, such as "0", "1" or "2".
    /// </summary>
    public static readonly DependencyProperty SelectionChangedCommandProperty =
        DependencyProperty.Register(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SegmentedControl));

    /// <summary>
    /// All three tooltip properties share OnToolTipChanged, which uses e.Property to decide which
    /// option button receives the new value.
    /// </summary>
    public static readonly DependencyProperty ToolTip1Property =
        DependencyProperty.Register(nameof(ToolTip1), typeof(object), typeof(SegmentedControl), 
            new PropertyMetadata(null, OnToolTipChanged));

    public static readonly DependencyProperty ToolTip2Property =
        DependencyProperty.Register(nameof(ToolTip2), typeof(object), typeof(SegmentedControl), 
            new PropertyMetadata(null, OnToolTipChanged));

    public static readonly DependencyProperty ToolTip3Property =
        DependencyProperty.Register(nameof(ToolTip3), typeof(object), typeof(SegmentedControl), 
            new PropertyMetadata(null, OnToolTipChanged));

    /// <summary>
    /// This guard is shared by OnSelectedIndexChanged and OnSelectionChanged, and while it is true
    /// both return at once. It stops OnSelectedIndexChanged from rerunning the visual update when
    /// OnSelectionChanged sets SelectedIndex itself.
    /// </summary>
    private bool _isUpdatingSelection;

    /// <summary>
    /// Each instance creates its own brushes: one for the selected background, one for hover, and a
    /// transparent one for the cleared state.
    /// </summary>
    private SolidColorBrush _selectedBrush = new((Color)ColorConverter.ConvertFromString("#43464e"));
    private SolidColorBrush _hoverBrush = new((Color)ColorConverter.ConvertFromString("#393c45"));
    private SolidColorBrush _transparentBrush = new(Colors.Transparent);

    public SegmentedControl()
    {
        InitializeComponent();
        // The command is created here rather than as a metadata default, so each instance gets a
        // command tied to its own OnSelectionChanged.
        SelectionChangedCommand = new RelayCommand<string>(OnSelectionChanged);
        Loaded += SegmentedControl_Loaded;
    }

    private void SegmentedControl_Loaded(object sender, RoutedEventArgs e)
    {
        // The named option buttons may not exist when properties are first set, so
        // UpdateButtonStates and OnToolTipChanged skip their work. Once loading is done, the
        // selection highlight and all three tooltips are applied here.
        UpdateButtonStates(SelectedIndex);
        
        if (Option1 != null && Option2 != null && Option3 != null)
        {
            Option1.ToolTip = ToolTip1;
            Option2.ToolTip = ToolTip2;
            Option3.ToolTip = ToolTip3;
        }
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    public object Icon1
    {
        get => GetValue(Icon1Property);
        set => SetValue(Icon1Property, value);
    }

    public object Icon2
    {
        get => GetValue(Icon2Property);
        set => SetValue(Icon2Property, value);
    }

    public object Icon3
    {
        get => GetValue(Icon3Property);
        set => SetValue(Icon3Property, value);
    }

    public object ToolTip1
    {
        get => GetValue(ToolTip1Property);
        set => SetValue(ToolTip1Property, value);
    }

    public object ToolTip2
    {
        get => GetValue(ToolTip2Property);
        set => SetValue(ToolTip2Property, value);
    }

    public object ToolTip3
    {
        get => GetValue(ToolTip3Property);
        set => SetValue(ToolTip3Property, value);
    }

    public ICommand SelectionChangedCommand
    {
        get => (ICommand)GetValue(SelectionChangedCommandProperty);
        set => SetValue(SelectionChangedCommandProperty, value);
    }

    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    
    private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SegmentedControl)d;
        
        // When the change comes from OnSelectionChanged, that method already applies the button
        // states, so this callback returns at once.
        if (control._isUpdatingSelection)
            return;
            
        control._isUpdatingSelection = true;
        
        try
        {
            var newIndex = (int)e.NewValue;
            control.UpdateButtonStates(newIndex);
            
            // After a change made from code, the outer border's hover background is recomputed
            // from IsMouseOver so it matches where the pointer currently is.
            bool isHovering = control.IsMouseOver;
            control.UpdateHoverState(isHovering);
        }
        finally
        {
            control._isUpdatingSelection = false;
        }
    }

    private static void OnToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SegmentedControl)d;
        if (control.Option1 == null || control.Option2 == null || control.Option3 == null)
            return;
            
        if (e.Property == ToolTip1Property)
            control.Option1.ToolTip = e.NewValue;
        else if (e.Property == ToolTip2Property)
            control.Option2.ToolTip = e.NewValue;
        else if (e.Property == ToolTip3Property)
            control.Option3.ToolTip = e.NewValue;
    }

    /// <summary>
    /// Runs when an option fires SelectionChangedCommand. For example, with SelectedIndex at 0 and
    /// parameter "2": index 2 passes CheckProFeature, SelectedIndex becomes 2, the buttons are
    /// restyled, and SelectionChanged fires with old 0 and new 2. A non-numeric parameter, or one
    /// equal to the current index, does nothing.
    /// </summary>
    private void OnSelectionChanged(string parameter)
    {
        if (_isUpdatingSelection)
            return;
            
        _isUpdatingSelection = true;
        
        try
        {
            if (int.TryParse(parameter, out int newIndex))
            {
                var oldIndex = SelectedIndex;
                if (oldIndex != newIndex)
                {
                    // When access is refused, the buttons are reset to oldIndex to undo any
                    // checked state the clicked button may already have taken. SelectedIndex stays
                    // unchanged and no event is raised.
                    if (!CheckProFeature(newIndex))
                        {
                            UpdateButtonStates(oldIndex);
                            return; // If user doesn't have access, return
                        }
                        
                    // _isUpdatingSelection is still true here, so the property callback returns
                    // early. That is why UpdateButtonStates is called directly on the next line.
                    SelectedIndex = newIndex;
                    UpdateButtonStates(newIndex);
                    
                    // The event is raised only after SelectedIndex holds the new value, so
                    // handlers that read the property see the new selection.
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldIndex, newIndex));
                }
            }
        }
        finally
        {
            _isUpdatingSelection = false;
        }
    }

    /// <summary>
    /// Only index 1 is gated. An expired or deactivated license shows the feature alert and returns
    /// true, letting the selection go ahead. Otherwise a Pro license returns true with no alert,
    /// and anything else shows the alert and returns false. Indices 0 and 2, and any other value,
    /// return true.
    /// </summary>
    private bool CheckProFeature(int index)
    {
        // Check if this is the option (index 1) that requires Pro
        if (index == 1)
        {
            // Check if the user has Pro access
            var isPro = FenleNex.Win.SharedDependencies.LicenseController.License.LicenseController.Instance
                .LicenseInformation.Pro;
                
            // Check if the license is expired
            var isExpired = 
                FenleNex.Win.SharedDependencies.LicenseController.License.LicenseController.Instance.LicenseInformation
                    .LicenseState == LicenseState.Expired
                || FenleNex.Win.SharedDependencies.LicenseController.License.LicenseController.Instance.LicenseInformation
                    .LicenseState == LicenseState.Deactivated;
                    
            if (isExpired)
            {
                // Show alert for expired license
                NavigationProvider.Instance.ShowProFeatureAlert(ProFeature.MIGRATE, isExpired);
                return true;
            }

            if(isPro) return true; // Do not show popup
            
            // Show alert for non-pro users
            NavigationProvider.Instance.ShowProFeatureAlert(ProFeature.MIGRATE, isExpired);
            return false;
        }
        
        return true; // Allow other options
    }

    /// <summary>
    /// Applies to whichever Border raised the event. Leaving always restores the transparent brush,
    /// never the selected brush.
    /// </summary>
    private void Border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (sender is Border border)
        {
            border.Background = _hoverBrush;
        }
    }

    private void Border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (sender is Border border)
        {
            border.Background = _transparentBrush;
        }
    }
    
    /// <summary>
    /// Targets the Border that is the parent of PART_Root. Nothing changes if PART_Root is null or
    /// its parent is not a Border.
    /// </summary>
    private void UpdateHoverState(bool isHovering)
    {
        if (PART_Root?.Parent is Border border)
        {
            border.Background = isHovering ? _hoverBrush : _transparentBrush;
        }
    }
        
    /// <summary>
    /// Does nothing until all three option buttons exist. An index outside 0 to 2 unchecks and
    /// clears every option, since none of the comparisons match.
    /// </summary>
    private void UpdateButtonStates(int selectedIndex)
    {
        if (Option1 == null || Option2 == null || Option3 == null)
            return;
            
        Option1.IsChecked = selectedIndex == 0;
        Option2.IsChecked = selectedIndex == 1;
        Option3.IsChecked = selectedIndex == 2;
            
        // Update visual styling
        Option1.Background = selectedIndex == 0 ? _selectedBrush : _transparentBrush;
        Option2.Background = selectedIndex == 1 ? _selectedBrush : _transparentBrush;
        Option3.Background = selectedIndex == 2 ? _selectedBrush : _transparentBrush;
        
        // Runs last because it reads the IsChecked values that were just set.
        UpdateIconColors();
    }
    
    /// <summary>
    /// The checked option's image gets full opacity and the others get 0.6. A button whose Content
    /// is not directly an Image is left alone, and any exception is written to the console and not
    /// rethrown.
    /// </summary>
    private void UpdateIconColors()
    {
        try
        {
            // Try to find the Image in the first button
            if (Option1?.Content is Image image1)
            {
                image1.Opacity = Option1.IsChecked == true ? 1.0 : 0.6;
            }
                
            // Try to find the Image in the second button
            if (Option2?.Content is Image image2)
            {
                image2.Opacity = Option2.IsChecked == true ? 1.0 : 0.6;
            }
                
            // Try to find the Image in the third button
            if (Option3?.Content is Image image3)
            {
                image3.Opacity = Option3.IsChecked == true ? 1.0 : 0.6;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error updating icon colors: " + ex.Message);
        }
    }
}


/// <summary>
/// Carries the index before and after an accepted change. It is raised only by OnSelectionChanged,
/// not when SelectedIndex is set from code.
/// </summary>
public class SelectionChangedEventArgs : EventArgs
{
    public int OldIndex { get; }
    public int NewIndex { get; }

    public SelectionChangedEventArgs(int oldIndex, int newIndex)
    {
        OldIndex = oldIndex;
        NewIndex = newIndex;
    }
}

/// <summary>
/// A generic ICommand that casts the incoming object parameter to T before calling its delegates. A
/// parameter of another type makes the cast throw InvalidCastException in both CanExecute and
/// Execute.
/// </summary>
public class RelayCommand<T> : ICommand
{
    private readonly Action<T> _execute;
    private readonly Func<T, bool> _canExecute;

    public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
    {
        // execute is required and throws if null. canExecute is optional, and when it is null
        // CanExecute always returns true.
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return _canExecute == null || _canExecute((T)parameter);
    }

    public void Execute(object parameter)
    {
        _execute((T)parameter);
    }

    /// <summary>
    /// Subscriptions are forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute
    /// on its own input events instead of this class raising the event itself.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
