/*
 * Mirrors the engine's drive nodes as a list of node view models and turns page changes into
 * engine calls for the archive, retrieve and migrate flows. Each node's IsSelected or IsReady
 * change runs CheckSelections, whose result goes to IsValidSelection, whose setter rebuilds the
 * navigation bar while the DISKS or MIGRATE page is shown. In migrate mode the DISKS page picks
 * one drive; moving forward to MIGRATE makes it the engine source and switches the pane to
 * SOURCE_SELECTION; moving forward to TRANSFERS sets the selected drives as destinations and
 * creates transfers. A change of canister mode, an engine reset or a source and destination reset
 * puts every node back to its default state.
 */
using CanisterUI.Helpers;
using CanisterUI.Pages;
using CommunityToolkit.Mvvm.Input;
using Localization.Properties;
using Sentry;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace CanisterUI.ViewModels
{
    public class DiskPaneViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _backButtonClicked;
        private ICommand _nextButtonClicked;
        private bool _isValidSelection;
        private DiskPaneMode _diskPaneMode;
        /// <summary>
        /// Set while NodePropertyChanged deselects other nodes, because each of those deselections
        /// raises PropertyChanged back into the same handler.
        /// </summary>
        private bool _isHandlingSelection;
        private static DiskPaneViewModel s_instance;
        #endregion Fields

        #region Properties

        /// <summary>
        /// The one disk pane of the program, shown by the DISKS and MIGRATE pages: each instance would create the transfers again.
        /// </summary>
        public static DiskPaneViewModel Instance => s_instance ??= new DiskPaneViewModel();

        public ICommand AddTransferButtonClicked { get; set; }

        public ICommand BackButtonClicked
        {
            get { return _backButtonClicked; }
            set { _backButtonClicked = value; OnPropertyChanged(nameof(BackButtonClicked)); }
        }
        public ICommand NextButtonClicked
        {
            get { return _nextButtonClicked; }
            set { _nextButtonClicked = value; OnPropertyChanged(nameof(NextButtonClicked)); }
        }
        public AsyncObservableCollection<LtoNodeViewModel> Destinations { get; private set; }
        /// <summary>
        /// Only a real change pushes the mode to every node and raises the notification, so setting
        /// the current value again does nothing.
        /// </summary>
        public DiskPaneMode DiskPaneMode
        {
            get { return _diskPaneMode; }
            set
            {
                if (_diskPaneMode != value)
                {
                    _diskPaneMode = value;
                    SetDiskPaneModeOnNodes(value);
                    OnPropertyChanged(nameof(DiskPaneMode));
                }
            }
        }

        private void SetDiskPaneModeOnNodes(DiskPaneMode value)
        {
            foreach (LtoNodeViewModel Node in Destinations)
            {
                Node.DiskPaneMode = value;
            }
        }

        /// <summary>
        /// The navigation refresh below runs even when the value is unchanged, so every recheck on
        /// the DISKS or MIGRATE page rebuilds the bar; on other pages the value is only stored.
        /// </summary>
        public bool IsValidSelection
        {
            get { return _isValidSelection; }
            set
            {
                if (_isValidSelection != value)
                {
                    _isValidSelection = value;
                    OnPropertyChanged(nameof(IsValidSelection));
                }
                if (NavigationProvider.Instance.CurrentPage.PageType == ApplicationPage.DISKS ||
                    NavigationProvider.Instance.CurrentPage.PageType == ApplicationPage.MIGRATE)
                {
                    SetNavigationProperties(SettingProvider.Instance.CanisterMode);
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Builds one view model per engine node, then subscribes to the engine, settings and
        /// navigation singletons; no subscription is removed in this class, so the providers keep
        /// this instance referenced.
        /// </summary>
        public DiskPaneViewModel()
        {
            Destinations = new AsyncObservableCollection<LtoNodeViewModel>();

            // Numbers start at 1 in the engine's order, so three nodes get 1, 2 and 3.
            int index = 1;
            foreach (LtoNode destination in CanEngineProvider.Instance.LtoNodes)
            {
                LtoNodeViewModel nodeViewModel = new LtoNodeViewModel(destination, index);
                nodeViewModel.PropertyChanged += NodePropertyChanged;
                Destinations.Add(nodeViewModel);
                index++;
            }

            CanEngineProvider.Instance.LtoNodes.CollectionChanged += EngineProviderNodes_CollectionChanged;
            SettingProvider.Instance.PropertyChanged += SettingProvider_PropertyChanged;
            CanEngineProvider.Instance.EngineReset += CanEngine_Reset;
            CanEngineProvider.Instance.ResetSourceAndDestinations += ResetLtoNodes;
            NavigationProvider.Instance.PageChanged += NavigationProvider_PageChanged;
        }

        private void NavigationProvider_PageChanged(object sender, PageChangedEventArgs e)
        {
            if (e.NewPage.PageType == ApplicationPage.DISKS)
            {
                // Entering DISKS always returns the pane to destination selection, which also
                // pushes that mode to every node before the navigation bar is built.
                DiskPaneMode = DiskPaneMode.DESTINATION_SELECTION;

                // Going back from MIGRATE in migrate mode: the drive marked SOURCE loses that mark
                // and is selected again. Selecting it raises NodePropertyChanged, which deselects
                // the other drives and rechecks the selection.
                if (e.Direction == Direction.Back)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Migrate)
                    {
                        LtoNodeViewModel driveViewModel = GetSourceDrive();
                        if (driveViewModel != null)
                        {
                            driveViewModel.Node.SetNodeSelectionState(NodeSelectionState.NONE);
                            driveViewModel.IsSelected = true;
                        }
                    }
                }

                // Built after the mode change, because the Migrate branch of
                // SetNavigationProperties depends on DiskPaneMode.
                SetNavigationProperties(SettingProvider.Instance.CanisterMode);
                return;
            }
            else if (e.NewPage.PageType == ApplicationPage.MIGRATE)
            {
                // Forward into MIGRATE: the selected drive becomes the engine source, is marked
                // SOURCE and is deselected, so the list is free for choosing destinations. In
                // migrate mode CheckSelections allows Next only with exactly one selection, so
                // FirstOrDefault takes that drive.
                if (e.Direction == Direction.Forward)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Migrate)
                    {
                        LtoNodeViewModel driveViewModel = GetSelectedDrives().FirstOrDefault();
                        if (driveViewModel != null)
                        {
                            CanEngineProvider.Instance.SetSource(driveViewModel.Node);
                            driveViewModel.Node.SetNodeSelectionState(NodeSelectionState.SOURCE);
                            driveViewModel.IsSelected = false;
                        }
                        // The mode switch comes after the source is marked, and the navigation bar
                        // is then rebuilt for SOURCE_SELECTION.
                        DiskPaneMode = DiskPaneMode.SOURCE_SELECTION;
                        SetNavigationProperties(SettingProvider.Instance.CanisterMode);
                        return;
                    }
                }
            }
            else if (e.OldPage.PageType == ApplicationPage.MIGRATE && e.NewPage.PageType == ApplicationPage.TRANSFERS)
            {
                if (e.Direction == Direction.Forward)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Migrate)
                    {
                        // The source mark is cleared before destinations are read. The source
                        // drive was deselected on entry to MIGRATE, so it is among the
                        // destinations only if it was selected again there.
                        GetSourceDrive()?.Node.SetNodeSelectionState(NodeSelectionState.NONE);
                        List<LtoNode> destinations = GetSelectedDrives().Select(drive => drive.Node).ToList();
                        CanEngineProvider.Instance.SetDestinationNodes(destinations);

                        // Destinations are set whether or not the licence check passes; only the
                        // creation of transfers depends on it.
                        if (CanisterUI.Helpers.LicenseUIHelper.CheckNotExpiredWithUI())
                        {
                            CanEngineProvider.Instance.CreateTransfers(TransferType.MIGRATE);
                        }
                    }
                }
            }
            else if (e.OldPage.PageType == ApplicationPage.DISKS && e.NewPage.PageType == ApplicationPage.DROPZONE)
            {
                if (e.Direction == Direction.Forward)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Retrieve)
                    {
                        // Retrieve: the first selected drive becomes the source. DropZoneViewModel
                        // sets the destinations when it leaves the drop zone forward to TRANSFERS.
                        LtoNode source = GetSelectedDrives().Select(drive => drive.Node).FirstOrDefault();
                        if (source != null)
                        {
                            CanEngineProvider.Instance.SetSource(source);
                        }
                    }
                }
            }
            else if (e.OldPage.PageType == ApplicationPage.DISKS && e.NewPage.PageType == ApplicationPage.TRANSFERS)
            {
                if (e.Direction == Direction.Forward)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Archive)
                    {
                        // Archive: every selected drive becomes a destination. The source was set
                        // by DropZoneViewModel when it left the drop zone forward to DISKS.
                        CanEngineProvider.Instance.SetDestinationNodes(GetSelectedDrives().Select(drive => drive.Node).ToList());

                        if (CanisterUI.Helpers.LicenseUIHelper.CheckNotExpiredWithUI())
                        {
                            CanEngineProvider.Instance.CreateTransfers(TransferType.ARCHIVE);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the properties for navigation.
        /// </summary>
        private void SetNavigationProperties(CanisterMode canisterMode)
        {
            // These defaults give a visible Back button, an enabled but hidden Next button and no
            // description; a mode that no case matches keeps them.
            string description = string.Empty;
            bool isNextButtonEnabled = true;
            bool isNextButtonVisible = false;
            bool isBackButtonVisible = true;
            bool isButtonIconVisible = false;
            string nextButtonText = string.Empty;
            bool isActionButtonVisible = false;
            switch (canisterMode)
            {
                case CanisterMode.Archive:

                    description = Canister.DiskPaneArchiveDescription;
                    isNextButtonEnabled = IsValidSelection;
                    isNextButtonVisible = true;
                    isBackButtonVisible = false;
                    nextButtonText = Canister.Transfer;
                    // Every caller passes SettingProvider.Instance.CanisterMode, so inside this
                    // case the condition holds and the action button follows IsValidSelection.
                    isActionButtonVisible = SettingProvider.Instance.CanisterMode == CanisterMode.Archive ? IsValidSelection : false;
                    break;

                case CanisterMode.Retrieve:

                    description = Canister.DiskPaneRetrieveDescription;
                    isNextButtonEnabled = IsValidSelection;
                    isButtonIconVisible = IsValidSelection;
                    break;

                case CanisterMode.Migrate:

                    // DESTINATION_SELECTION is the mode set on the DISKS page and shows the
                    // icon-style Next; the other branch, used on MIGRATE, hides Back and shows a
                    // labelled Migrate button.
                    if (DiskPaneMode == DiskPaneMode.DESTINATION_SELECTION)
                    {
                        description = Canister.DiskPaneMigrateSourceDescription;
                        isNextButtonEnabled = IsValidSelection;
                        isButtonIconVisible = IsValidSelection;
                    }
                    else
                    {
                        description = Canister.DiskPaneMigrateDestinationDescription;
                        isNextButtonEnabled = IsValidSelection;
                        isNextButtonVisible = true;
                        isBackButtonVisible = false;
                        nextButtonText = Canister.Migrate;
                        isActionButtonVisible = SettingProvider.Instance.CanisterMode == CanisterMode.Migrate ? IsValidSelection : false;
                    }
                    break;
            }

            NavigationProperties navigationProperties = new NavigationProperties(isNextButtonVisible, isBackButtonVisible, isButtonIconVisible, description, isNextButtonEnabled, nextButtonText, isActionButtonVisible);
            NavigationProvider.Instance.SetNavigationProperties(navigationProperties);
        }

        /// <summary>
        /// Archive accepts one or more selected drives, every other mode exactly one, and every
        /// selected drive must be queueable. Example: two queueable drives selected is valid in
        /// Archive but not in Retrieve. With nothing selected the count test fails, although All on
        /// an empty list would return true.
        /// </summary>
        private void CheckSelections()
        {
            if (SettingProvider.Instance.CanisterMode == CanisterMode.Archive)
            {
                IsValidSelection = GetSelectedDrives().Count > 0 && GetSelectedDrives().All(drive => { return drive.Node.IsQueueable; });
            }
            else
            {
                IsValidSelection = GetSelectedDrives().Count == 1 && GetSelectedDrives().All(drive => { return drive.Node.IsQueueable; });
            }
        }

        /// <summary>
        /// Returns a new list on every call, in the order of Destinations; CheckSelections calls it
        /// twice per branch.
        /// </summary>
        private List<LtoNodeViewModel> GetSelectedDrives()
        {
            List<LtoNodeViewModel> drives = new List<LtoNodeViewModel>();
            foreach (LtoNodeViewModel drive in Destinations)
            {
                if (drive.IsSelected)
                {
                    drives.Add(drive);
                }
            }
            return drives;
        }

        /// <summary>
        /// Returns null when no node is marked SOURCE.
        /// </summary>
        private LtoNodeViewModel GetSourceDrive()
        {
            return Destinations.Where(vm => vm.Node.NodeSelectionState == NodeSelectionState.SOURCE).FirstOrDefault();
        }

        /// <summary>
        ///  Resets all nodes to their default state.
        /// </summary>
        private void ResetAllNodes()
        {
            // The mode is set before the nodes are reset, so every node first receives
            // DESTINATION_SELECTION.
            DiskPaneMode = DiskPaneMode.DESTINATION_SELECTION;
            foreach (LtoNodeViewModel Node in Destinations)
            {
                Node.Reset();
            }
        }

        private void SettingProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingProvider.CanisterMode))
            {
                // Resetting before the check keeps selections from the previous mode from counting
                // toward the new one.
                ResetAllNodes();
                CheckSelections();
            }
        }

        /// <summary>
        ///  Handles changes to the IsSelected property of the nodes, updates the view model and checks selections. Also, in migrate and retrieve mode, deselects other nodes when the current one is selected.
        /// </summary>
        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LtoNodeViewModel.IsSelected))
            {
                // Migrate and retrieve allow a single selected drive; archive skips this block and
                // keeps multiple selections.
                if (SettingProvider.Instance.CanisterMode == CanisterMode.Migrate || SettingProvider.Instance.CanisterMode == CanisterMode.Retrieve)
                {
                    // The nested calls raised by deselections return here and skip CheckSelections
                    // too, so the outer call checks the selection once after all other drives are
                    // cleared.
                    if (_isHandlingSelection)
                        return;

                    _isHandlingSelection = true;

                    try
                    {
                        // Only a selection clears the other drives; a deselection leaves them as
                        // they are.
                        if (sender is LtoNodeViewModel selectedNodeViewModel && selectedNodeViewModel.IsSelected)
                        {
                            foreach (var nodeViewModel in Destinations)
                            {
                                if (nodeViewModel != sender && nodeViewModel.IsSelected)
                                {
                                    nodeViewModel.IsSelected = false;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Cleared in finally, so a throwing setter cannot leave the guard set and
                        // block all later single-selection handling.
                        _isHandlingSelection = false;
                    }
                }
            }

            // A change of readiness reruns the check as well as a change of selection.
            if (e.PropertyName == nameof(LtoNodeViewModel.IsSelected) || e.PropertyName == nameof(LtoNodeViewModel.IsReady))
            {
                CheckSelections();
            }
        }

        /// <summary>
        ///  Adds or removes node view models when the engine's node collection changes, so the view model stays in sync with the engine.
        /// </summary>
        private void EngineProviderNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Replace, Move and Reset leave Destinations
            // unchanged.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (LtoNode newNode in e.NewItems)
                {
                    // New nodes are numbered from the current count, so with two nodes listed the
                    // new node gets 3.
                    int index = Destinations.Count + 1;
                    LtoNodeViewModel nodeViewModel = new LtoNodeViewModel(newNode, index);
                    nodeViewModel.PropertyChanged += NodePropertyChanged;
                    Destinations.Add(nodeViewModel);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (LtoNode removedNode in e.OldItems)
                {
                    // Matches the view model by reference to the removed engine node.
                    Destinations.RemoveWhere(destination => destination.Node == removedNode);
                }
            }
        }

        /// <summary>
        ///  Resets all nodes to their default state when the engine is reset.
        /// </summary>
        private void CanEngine_Reset(object sender, EventArgs e)
        {
            // Does the same as ResetLtoNodes, so an engine reset and a source and destination
            // reset both return the pane to its default state.
            ResetAllNodes();
        }

        private void ResetLtoNodes(object sender, EventArgs e)
        {
            ResetAllNodes();
        }
    }
}
