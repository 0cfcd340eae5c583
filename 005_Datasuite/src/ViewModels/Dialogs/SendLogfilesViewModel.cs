/*
 * Collects a name, a mail address and a comment, and sends the log files through MailService on a
 * worker task. SendFiles sets IsSending while the request runs. On the captured UI context it then
 * clears IsSending and sets either IsSent or HasError from the boolean result. Finished turns true
 * once either outcome flag is set, and the outcome setters announce it so the view can switch
 * state. The setters of the three inputs also re-announce SendFilesCommand, which is rebuilt on
 * every read.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Datasuite.Services;
using GalaSoft.MvvmLight.Command;

namespace Datasuite.ViewModels.Dialogs
{
    public class SendLogfilesViewModel : INotifyPropertyChanged
    {
        public SendLogfilesViewModel()
        {
            // These assignments raise nothing, because each field already holds false and the
            // setters ignore unchanged values.
            IsSending = false;
            IsSent = false;
            HasError = false;
        }
        #region commands

        /// <summary>
        /// The send command.
        /// </summary>
        public ICommand SendFilesCommand => new RelayCommand(this.SendFiles);

        #endregion commands

        #region properties
        private string name;

        /// <summary>
        /// Name, the user enters
        /// </summary>
        public string Name
        {
            get => this.name;

            set
            {
                if (string.Equals(this.name, value))
                {
                    return;
                }

                this.name = value;
                // Raising the command name makes bindings fetch a new command object after each
                // edit of the input. Mail and Comment do the same.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SendFilesCommand)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Mailadress, the user enters
        /// </summary>
        private string mail;

        public string Mail
        {
            get => this.mail;

            set
            {
                if (string.Equals(this.mail, value))
                {
                    return;
                }

                this.mail = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SendFilesCommand)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Mail)));
            }
        }

        /// <summary>
        /// Comment, the user enters
        /// </summary>
        private string comment;
        public string Comment
        {
            get => this.comment;

            set
            {
                if (string.Equals(this.comment, value))
                {
                    return;
                }

                this.comment = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SendFilesCommand)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Comment)));
            }
        }

        /// <summary>
        /// Bool, true while the log files are being sent
        /// </summary>
        private bool isSending;

        public bool IsSending
        {
            get => this.isSending;

            set
            {
                if (this.isSending == value)
                {
                    return;
                }

                this.isSending = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSending)));
            }
        }

        /// <summary>
        /// Bool true, when message has been send to Datasuite-Server
        /// </summary>
        private bool isSent;

        public bool IsSent
        {
            get => this.isSent;

            set
            {
                if (this.isSent == value)
                {
                    return;
                }

                this.isSent = value;
                // Finished depends on this flag, so it is announced too; HasError's setter does
                // the same.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Finished)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSent)));
            }
        }

        /// <summary>
        /// Bool, gets true, when the HTTP-Request failes
        /// </summary>
        private bool hasError;

        public bool HasError
        {
            get => this.hasError;

            set
            {
                if (this.hasError == value)
                {
                    return;
                }

                this.hasError = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Finished)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasError)));
            }
        }

        /// <summary>
        /// For example, IsSent false and HasError true give true, and both false keep it false.
        /// </summary>
        public bool Finished => HasError || IsSent;

        #endregion properties

        #region methods

        /// <summary>
        /// Must run on a thread with a synchronization context, such as the UI thread when the
        /// button invokes the command. FromCurrentSynchronizationContext captures that context here
        /// and throws InvalidOperationException when there is none.
        /// </summary>
        private void SendFiles()
        {
            // wait indicator on
            IsSending = true;
            // Task.Run with an async delegate unwraps the inner task, so t is the send task itself
            // and t.Result is its boolean outcome. The continuation runs on the captured context,
            // so the flags change on the UI thread.
            Task.Run(() => MailService.SendLogFilesAsync(Name, Mail, Comment)).ContinueWith(t => 
            {
                // wait indicator off
                IsSending = false;
                if (t.Result)
                {
                    IsSent = true;
                }
                else
                {
                    HasError = true;
                }
            },  TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion methods

        #region events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes the PropertyChangedEvent
        /// </summary>
        /// <param name="eventArgs">arguments for the event</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion events
    }
}
