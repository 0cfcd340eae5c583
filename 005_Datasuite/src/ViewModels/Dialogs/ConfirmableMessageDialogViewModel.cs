/*
 * Holds the four texts a confirm/cancel dialog shows and tells bound views when any of them
 * changes. Both constructors route through Initialize, which assigns each text through its
 * property setter, so a view that is already bound refreshes after a later Initialize call. Each
 * setter compares with the static string.Equals, which is ordinal and accepts nulls, and raises
 * PropertyChanged only when the text really changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Datasuite.Properties;

namespace Datasuite.ViewModels.Dialogs
{
    public class ConfirmableMessageDialogViewModel : INotifyPropertyChanged
    {
        #region constructors

        /// <summary>
        /// Fills both buttons with the localized confirm and cancel texts from the resources, so
        /// callers only supply title and message.
        /// </summary>
        public ConfirmableMessageDialogViewModel(string title, string message)
        {
            this.Initialize(title, message, Resources.Button_Confirm, Resources.Button_Cancel);
        }

        public ConfirmableMessageDialogViewModel(string title, string message, string confirmMessage, string cancelMessage)
        {
            this.Initialize(title, message, confirmMessage, cancelMessage);
        }

        /// <summary>
        /// Public, so an existing instance can be reused for another prompt. Each setter fires only
        /// if its text differs: passing the same title again raises nothing for Title, while a new
        /// message still raises Message.
        /// </summary>
        public void Initialize(string title, string message, string confirmMessage, string cancelMessage)
        {
            this.Title = title;
            this.Message = message;
            this.ConfirmButtonMessage = confirmMessage;
            this.CancelButtonMessage = cancelMessage;
        }
        #endregion

        #region fields
        
        private string title;
        private string message;
        private string confirmButtonMessage;
        private string cancelButtonMessage;
        #endregion

        #region properties
        /// <summary>
        /// Title of the dialog
        /// </summary>
        public string Title
        {
            get => this.title;

            set
            {
                // The static string.Equals treats two nulls as equal, so clearing a title that is
                // already null stays silent.
                if (string.Equals(this.title, value))
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        /// <summary>
        /// Message to display in dialog
        /// </summary>
        public string Message
        {
            get => this.message;

            set
            {
                if (string.Equals(this.message, value))
                {
                    return;
                }

                this.message = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        /// <summary>
        /// Message to display confirm button with
        /// </summary>
        public string ConfirmButtonMessage
        {
            get => this.confirmButtonMessage;

            set
            {
                if (string.Equals(this.confirmButtonMessage, value))
                {
                    return;
                }

                this.confirmButtonMessage = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfirmButtonMessage)));
            }
        }

        /// <summary>
        /// Message to display cancel button with
        /// </summary>
        public string CancelButtonMessage
        {
            get => this.cancelButtonMessage;

            set
            {
                if (string.Equals(this.cancelButtonMessage, value))
                {
                    return;
                }

                this.cancelButtonMessage = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CancelButtonMessage)));
            }
        }
        #endregion

        #region events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Invokes the PropertyChangedEvent
        /// </summary>
        /// <param name="eventArgs">arguments for the event</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscriber nothing happens; the handlers run synchronously on the thread
            // that called the setter.
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
