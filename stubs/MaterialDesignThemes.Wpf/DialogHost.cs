// Stand-in for the MaterialDesignThemes package (MaterialDesignThemes.Wpf): the DialogHost that shows
// a dialog view over the window and hands back the parameter it was closed with. Not served by any
// registry; only the members that Datasuite calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogOpenedEventArgs : EventArgs
    {
        public DialogOpenedEventArgs(DialogSession session) { Session = session; }

        public DialogSession Session { get; }
    }

    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(DialogSession session, object parameter)
        {
            Session = session;
            Parameter = parameter;
        }

        public DialogSession Session { get; }
        public object Parameter { get; }
        public bool IsCancelled { get; private set; }

        public void Cancel() => IsCancelled = true;
    }

    /// <summary>One open dialog; closing it ends the task that DialogHost.Show returned.</summary>
    public class DialogSession
    {
        private readonly DialogHost _host;
        private readonly DialogClosingEventHandler _closing;
        private readonly TaskCompletionSource<object> _result = new TaskCompletionSource<object>();

        internal DialogSession(DialogHost host, object content, DialogClosingEventHandler closing)
        {
            _host = host;
            Content = content;
            _closing = closing;
        }

        public object Content { get; }
        public bool IsEnded { get; private set; }
        internal Task<object> Task => _result.Task;

        public void Close() => Close(null);

        public void Close(object parameter)
        {
            if (IsEnded) return;
            var args = new DialogClosingEventArgs(this, parameter);
            _closing?.Invoke(_host, args);
            if (args.IsCancelled) return;
            IsEnded = true;
            _host.Hide();
            _result.TrySetResult(parameter);
        }
    }

    /// <summary>
    /// Hosts the window content; a dialog shown for its Identifier is put in a popup centred over it.
    /// </summary>
    public class DialogHost : ContentControl
    {
        private static readonly List<DialogHost> LoadedHosts = new List<DialogHost>();
        private readonly Popup _popup;
        private DialogSession _session;

        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public DialogHost()
        {
            _popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Center, StaysOpen = true };
            Loaded += (s, e) => LoadedHosts.Add(this);
            Unloaded += (s, e) => LoadedHosts.Remove(this);
        }

        public object Identifier { get; set; }

        public bool IsOpen => _session != null && !_session.IsEnded;

        public static Task<object> Show(object content, object dialogIdentifier) => Show(content, dialogIdentifier, null, null);

        public static Task<object> Show(object content, object dialogIdentifier, DialogClosingEventHandler closingEventHandler) =>
            Show(content, dialogIdentifier, null, closingEventHandler);

        public static Task<object> Show(object content, object dialogIdentifier, DialogOpenedEventHandler openedEventHandler,
            DialogClosingEventHandler closingEventHandler)
        {
            var host = LoadedHosts.FirstOrDefault(h => Equals(h.Identifier, dialogIdentifier))
                       ?? throw new InvalidOperationException("No loaded DialogHost has the identifier " + dialogIdentifier);
            if (host.IsOpen) throw new InvalidOperationException("The DialogHost is already open.");

            var session = new DialogSession(host, content, closingEventHandler);
            host._session = session;
            // The close binding sits on this show's own border, so a dialog shown again gets no second binding.
            var border = new Border { Child = content as UIElement ?? new ContentPresenter { Content = content } };
            border.CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => session.Close(e.Parameter)));
            host._popup.Child = border;
            host._popup.IsOpen = true;
            openedEventHandler?.Invoke(host, new DialogOpenedEventArgs(session));
            return session.Task;
        }

        internal void Hide()
        {
            _popup.IsOpen = false;
            // The dialog leaves its border, so the same dialog object can be shown again.
            if (_popup.Child is Border border) border.Child = null;
            _popup.Child = null;
        }
    }
}
