using CanisterUI.Helpers;
using CanisterUI.Helpers.Messages;
using CanisterUI.Pages;
using CommunityToolkit.Mvvm.Input;
using Localization.Properties;
using Sentry;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.Interfaces.Enums;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;
using FenleNex.Win.Utilities.IO;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// ViewModel class for the drop zone used for drag and drop functionality.
    /// </summary>
    public class DropZoneViewModel : ViewModelBase
    {
        private bool _isValidSelection;
        private bool _folderPickerUsedThisSession;
        private static DropZoneViewModel s_instance;

        /// <summary>
        /// The one drop zone of the program: each instance would create the transfers again.
        /// </summary>
        public static DropZoneViewModel Instance => s_instance ??= new DropZoneViewModel();

        /// <summary>
        /// Gets or sets the command to execute the drag enter event.
        /// </summary>
        public ICommand DropZoneDragEnter { get; set; }

        /// <summary>
        /// Gets or sets the command to execute the drag leave event.
        /// </summary>
        public ICommand DropZoneDragLeave { get; set; }

        /// <summary>
        /// Gets or sets the command to execute the drop event with additional event args.
        /// </summary>
        public ICommand DropZoneDropped { get; set; }

        /// <summary>
        /// Gets or sets the command to execute when the drop zone is clicked.
        /// </summary>
        public ICommand DropZoneClicked { get; set; }

        /// <summary>
        /// Gets or sets the collection of source disk nodes associated with the drop zone.
        /// </summary>
        public AsyncObservableCollection<DiskNodeViewModel> DiskNodes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selection is valid.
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
                if (NavigationProvider.Instance.CurrentPage.PageType == ApplicationPage.DROPZONE)
                {
                    SetNavigationProperties(SettingProvider.Instance.CanisterMode);
                }
            }
        }

        private bool _isDragOver;

        /// <summary>
        /// Gets or sets a value indicating whether a drag-and-drop operation is currently in progress over the DropZone.
        /// </summary>
        public bool IsDragOver
        {
            get { return _isDragOver; }
            set
            {
                _isDragOver = value;
                OnPropertyChanged(nameof(IsDragOver));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropZoneViewModel"/> class.
        /// </summary>
        public DropZoneViewModel()
        {
            Messenger.Instance.Subscribe<NodeMenuItemClickedMessage>(this, MenuItemClicked, false);
            NavigationProvider.Instance.PageChanged += NavigationProvider_PageChanged;
            DiskNodes = new AsyncObservableCollection<DiskNodeViewModel>();
            DropZoneDragEnter = new RelayCommand(HandleDragEnter);
            DropZoneDragLeave = new RelayCommand(HandleDragLeave);
            DropZoneClicked = new RelayCommand(ShowSelectFolderDialog);
            DropZoneDropped = new RelayCommand<DragEventArgs>(HandleFileDrop);
            DiskNodes.CollectionChanged += Sources_CollectionChanged;
            SettingProvider.Instance.PropertyChanged += SettingProvider_PropertyChanged;
            CanEngineProvider.Instance.EngineReset += CanEngine_Reset;
            CanEngineProvider.Instance.EngineStateChanged += CanisterEngine_StatusChanged;
            CanEngineProvider.Instance.ResetSourceAndDestinations += ResetDiskNode;
            UpdateViewModelState();
        }

        private void NavigationProvider_PageChanged(object sender, PageChangedEventArgs e)
        {
            if (e.NewPage.PageType == ApplicationPage.DROPZONE)
            {
                SetNavigationProperties(SettingProvider.Instance.CanisterMode);
                return;
            }
            else if (e.OldPage.PageType == ApplicationPage.DROPZONE && e.NewPage.PageType == ApplicationPage.DISKS)
            {
                if (e.Direction == Direction.Forward)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Archive)
                    {
                        CanEngineProvider.Instance.SetSource(DiskNodes[0].Node);
                    }
                }
            }
            else if (e.OldPage.PageType == ApplicationPage.DROPZONE && e.NewPage.PageType == ApplicationPage.TRANSFERS)
            {
                if (e.Direction == Direction.Forward)
                {
                    if (SettingProvider.Instance.CanisterMode == CanisterMode.Retrieve)
                    {
                        CanEngineProvider.Instance.SetDestinationNodes(DiskNodes.Select(node => node.Node).ToList());

                        if (CanisterUI.Helpers.LicenseUIHelper.CheckNotExpiredWithUI())
                        {
                            CanEngineProvider.Instance.CreateTransfers(TransferType.RETRIEVE);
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

                    description = Canister.DropZoneArchiveDescription;
                    isNextButtonEnabled = IsValidSelection;
                    isButtonIconVisible = IsValidSelection;
                    break;

                case CanisterMode.Retrieve:

                    description = Canister.DropZoneRetrieveDescription;
                    isNextButtonEnabled = IsValidSelection;
                    isNextButtonVisible = true;
                    isBackButtonVisible = false;
                    nextButtonText = Canister.Transfer;
                    isActionButtonVisible = SettingProvider.Instance.CanisterMode == CanisterMode.Retrieve ? IsValidSelection : false;
                    break;
            }

            NavigationProperties navigationProperties = new NavigationProperties(isNextButtonVisible, isBackButtonVisible, isButtonIconVisible, description, isNextButtonEnabled, nextButtonText, isActionButtonVisible);
            NavigationProvider.Instance.SetNavigationProperties(navigationProperties);
        }

        private void UpdateViewModelState()
        {
            IsDragOver = false;
        }

        /// <summary>
        /// Handles the drag enter event.
        /// </summary>
        private void HandleDragEnter()
        {
            IsDragOver = true;
        }

        /// <summary>
        /// Handles the drag leave event.
        /// </summary>
        private void HandleDragLeave()
        {
            IsDragOver = false;
        }

        /// <summary>
        ///  Displays a folder picker dialog and adds the selected source to the collection.
        /// </summary>
        private void ShowSelectFolderDialog()
        {
            FolderPicker folderPicker = new FolderPicker();
            if (!_folderPickerUsedThisSession)
            {
                folderPicker.InputPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                _folderPickerUsedThisSession = true;
            }

            if (folderPicker.ShowDialog() == true)
            {
                if (DiskNodes.Count > 0)
                {
                    ClearSource(hardClear: true);
                    LogHelper.Info("Selection cleared", GetType());
                }

                if (Directory.Exists(folderPicker.ResultPath))
                {
                    string[] FileList = { folderPicker.ResultPath };
                    LogHelper.Info("Folder picked", GetType());

                    DiskNodeViewModel DiskNodeVm = new DiskNodeViewModel(FileList);
                    DiskNodes.Add(DiskNodeVm);
                    DiskNodeVm.Index();
                }
            }
        }

        /// <summary>
        /// Handles the file drop event, retrieves the dropped files, and adds them to the collection.
        /// </summary>
        private void HandleFileDrop(object obj)
        {
            IsDragOver = false;
            string[] FileList = ((DragEventArgs)obj).Data.GetData(DataFormats.FileDrop) as string[];
            if (FileList == null)
            {
                return;
            }
            LogHelper.Info($"{FileList.Length} files and/or folders dropped", GetType());

            if (DiskNodes.Count > 0)
            {
                ClearSource(hardClear: true);
                LogHelper.Info("Selection cleared", GetType());
            }

            DiskNodeViewModel DiskNodeVm = new DiskNodeViewModel(FileList);
            DiskNodes.Add(DiskNodeVm);
            DiskNodeVm.Index();
        }

        /// <summary>
        /// Checks the selections and updates the IsValidSelection property accordingly.
        /// </summary>
        private void CheckSelections()
        {
            IsValidSelection = DiskNodes.Count > 0 && DiskNodes.All(diskNode => diskNode.Node != null);
        }

        /// <summary>
        /// Clears the source selection.
        /// </summary>
        private void ClearSource(bool hardClear = false)
        {
            if (hardClear)
            {
                DiskNodes.FirstOrDefault()?.Node?.CancelIndexing();
                DiskNodes.FirstOrDefault()?.Node?.DisconnectIfMappedNetworkDrive();
            }
            DiskNodes.Clear();
        }

        private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckSelections();
        }

        private void CanisterEngine_StatusChanged(object sender, EngineStatus e)
        {
            UpdateViewModelState();
        }

        private void CanEngine_Reset(object sender, EventArgs e)
        {
            ClearSource(hardClear: true);
        }

        private void SettingProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingProvider.CanisterMode))
            {
                ClearSource();
                UpdateViewModelState();
                CheckSelections();
            }
        }

        /// <summary>
        ///  Resets the disk node by clearing the source selection.
        /// </summary>
        private void ResetDiskNode(object sender, EventArgs e)
        {
            ClearSource();
        }

        /// <summary>
        ///  Handles the menu item click event.
        /// </summary>
        private void MenuItemClicked(object obj)
        {
            NodeMenuButton action = ((NodeMenuItemClickedMessage)obj).ClickedButton;
            switch (action)
            {
                case NodeMenuButton.SOURCE_REPLACE:
                    ShowSelectFolderDialog();
                    break;

                case NodeMenuButton.SOURCE_CLEAR:
                    ClearSource(hardClear: true);
                    LogHelper.Info("Selection cleared", GetType());
                    break;
            }
        }
    }
}
