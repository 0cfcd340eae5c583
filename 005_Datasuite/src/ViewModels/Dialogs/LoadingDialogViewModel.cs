/*
 * Backs a loading dialog with a message, a progress value, an optional item counter and a cancel
 * command. Progress arrives through ProgressChanged, whose (object, int) signature lets it be
 * attached directly to a progress event. NextItem steps the counter shown as ItemProgressText.
 * CancelCommand calls Cancel on the current CancellationTokenSource, so code holding that source's
 * token sees the request. Each setter compares before storing and notifies only on a real change,
 * also announcing the derived ItemProgressText and CancelCommand.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Datasuite.ViewModels.Dialogs
{
    /// <summary>
    ///     ViewModel for Loading dialog.
    /// </summary>
    public class LoadingDialogViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string _loadingMessage;
        private int _progress;
        private int _currentItem;
        private int _itemsAmount;
        private bool _hasMultipleItems;
        /// <summary>
        /// Either created here or supplied by the caller; when supplied, the caller can watch its
        /// token for the cancel request.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        ///     Parameterless constructor.
        /// </summary>
        public LoadingDialogViewModel()
        {
            CanCancel = false;
            LoadingMessage = "";
            // Without an outside source the dialog makes its own, so Cancel always has a source to
            // call.
            CancellationTokenSource = new CancellationTokenSource();
            HasMultipleItems = false;
        }
        /// <summary>
        ///     Constructor with loading message.
        /// </summary>
        /// <param name="message"></param>
        public LoadingDialogViewModel(string message)
        {
            LoadingMessage = message;
            CanCancel = false;
            CancellationTokenSource = new CancellationTokenSource();
            HasMultipleItems = false;
        }
        /// <summary>
        ///     Constructor with loading message, CancellationTokenSource and can cancel.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationTokenSource"></param>
        /// <param name="canCancel"></param>
        public LoadingDialogViewModel(string message, CancellationTokenSource cancellationTokenSource, bool canCancel = true)
        {
            LoadingMessage = message;
            CanCancel = canCancel;
            // The caller's source is stored as given, so cancelling through the dialog cancels the
            // token the caller handed to its work.
            CancellationTokenSource = cancellationTokenSource;
            HasMultipleItems = false;
        }

        /// <summary>
        ///     Constructor with loading message, CancellationTokenSource and can cancel.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationTokenSource"></param>
        /// <param name="itemsAmount"></param>
        /// <param name="canCancel"></param>
        public LoadingDialogViewModel(string message, CancellationTokenSource cancellationTokenSource, int itemsAmount, bool canCancel = true)
        {
            LoadingMessage = message;
            CanCancel = canCancel;
            CancellationTokenSource = cancellationTokenSource;
            // Turns on the counter at item 1: with itemsAmount 3 the text reads (1/3), and
            // NextItem then moves it to (2/3) and (3/3).
            HasMultipleItems = true;
            ItemsAmount = itemsAmount;
            CurrentItem = 1;
        }

        /// <summary>
        /// Stops at ItemsAmount, so calls after the last item leave the counter as is, and it does
        /// nothing when the dialog was built without a count.
        /// </summary>
        public void NextItem()
        {
            if (HasMultipleItems && CurrentItem < ItemsAmount)
            {
                CurrentItem++;
            }
        }

        /// <summary>
        ///     Progress change handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="progress"></param>
        public void ProgressChanged(object sender, int progress)
        {
            // Forwards the value unchecked; the Progress setter skips notification when it equals
            // the current value.
            Progress = progress;
        }

        #region Commands

        /// <summary>
        ///     Command for canceling loading process.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(Cancel);

        #endregion

        /// <summary>
        ///     The <see cref="string" /> loading message.
        /// </summary>
        public string LoadingMessage
        {
            get
            {
                return _loadingMessage;
            }
            set
            {
                if (string.Equals(_loadingMessage, value, StringComparison.Ordinal))
                    return;

                _loadingMessage = value;

                // Inform UI for changes.
                OnPropertyChanged(new PropertyChangedEventArgs("LoadingMessage"));
            }
        }

        /// <summary>
        /// Computed on each read, so the CurrentItem and ItemsAmount setters announce it;
        /// constructors without a count leave both at 0, giving (0/0).
        /// </summary>
        public string ItemProgressText => $"({CurrentItem}/{ItemsAmount})";

        /// <summary>
        ///     The <see cref="int" /> progress.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress == value)
                    return;

                _progress = value;

                // Inform UI for changes.
                OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            }
        }

        public int CurrentItem
        {
            get { return _currentItem; }
            set
            {
                if (_currentItem == value)
                    return;

                _currentItem = value;

                OnPropertyChanged(new PropertyChangedEventArgs("ItemProgressText"));
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentItem"));

            }
        }

        public int ItemsAmount
        {
            get { return _itemsAmount; }
            set
            {
                if (_itemsAmount == value)
                    return;

                _itemsAmount = value;

                OnPropertyChanged(new PropertyChangedEventArgs("ItemProgressText"));
                OnPropertyChanged(new PropertyChangedEventArgs("ItemsAmount"));
            }
        }

        public bool HasMultipleItems
        {
            get { return _hasMultipleItems; }
            set
            {
                if (_hasMultipleItems == value)
                    return;

                _hasMultipleItems = value;

                OnPropertyChanged(new PropertyChangedEventArgs("HasMultipleItems"));
            }
        }

        /// <summary>
        /// Assigned only in the constructors, with no setter or notification, so it stays fixed for
        /// the dialog's lifetime.
        /// </summary>
        public bool CanCancel { get; }

        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return _cancellationTokenSource;
            }
            set
            {
                if (Equals(_cancellationTokenSource, value))
                    return;

                _cancellationTokenSource = value;

                // CancelCommand is announced with the source so bindings re-read it after the
                // source is replaced.
                OnPropertyChanged(new PropertyChangedEventArgs("CancelCommand"));
                OnPropertyChanged(new PropertyChangedEventArgs("CancellationTokenSource"));
            }
        }

        /// <summary>
        ///     Handles cancel command.
        /// </summary>
        private void Cancel()
        {
            // Requests cancellation on whichever source is current at call time; nothing else in
            // the dialog is reset here.
            CancellationTokenSource.Cancel();
        }

        #region Interaction with view

        /// <summary>
        ///     The property changed event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Calls the <see cref="PropertyChanged" />  event.
        /// </summary>
        /// <param name="eventArgs"></param>
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied first so an unsubscribe on another thread between the null
            // check and the call cannot leave a null delegate.
            var temp = PropertyChanged;
            temp?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
