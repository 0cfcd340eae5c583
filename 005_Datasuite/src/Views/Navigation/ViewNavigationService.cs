/*
 * Keeps the registered screens in a dictionary by key and shows one at a time as CurrentView,
 * whose setter raises PropertyChanged so a bound host can swap its content. NavigateTo pushes the
 * key being left onto a history stack, and GoBack pops it and shows that screen again with no
 * parameter. Every switch goes through Show, which calls NavigatedFrom on the outgoing view model
 * before anything changes and NavigatedTo on the incoming one afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Datasuite.ViewModels;

namespace Datasuite.Views.Navigation
{
    /// <summary>
    /// Shows one registered screen at a time as CurrentView and tells the view models of the screens
    /// left and entered.
    /// </summary>
    public class ViewNavigationService : IViewNavigationService, INotifyPropertyChanged
    {
        private readonly Dictionary<string, UserControl> _views = new Dictionary<string, UserControl>();
        private readonly Stack<string> _history = new Stack<string>();
        private UserControl _currentView;

        public UserControl CurrentView
        {
            get => _currentView;
            private set
            {
                _currentView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentView)));
            }
        }

        public string CurrentKey { get; private set; }

        public object Parameter { get; private set; }

        public bool CanNavigate => _views.Count > 0;

        public void Configure(string key, UserControl view)
        {
            // Registering a key again replaces its view.
            _views[key] = view;
        }

        public void NavigateTo(string key) => NavigateTo(key, null);

        public void NavigateTo(string key, object parameter)
        {
            if (!_views.TryGetValue(key, out var view))
            {
                // An unknown key throws before the history or the current screen changes.
                throw new ArgumentException("No screen is registered under " + key, nameof(key));
            }
            if (CurrentKey != null)
            {
                _history.Push(CurrentKey);
            }
            Show(key, view, parameter);
        }

        public void GoBack()
        {
            if (_history.Count > 0)
            {
                // Each call pops one key and pushes none; once the stack is empty, further calls
                // do nothing.
                var key = _history.Pop();
                Show(key, _views[key], null);
            }
        }

        private void Show(string key, UserControl view, object parameter)
        {
            (CurrentView?.DataContext as IViewModel)?.NavigatedFrom();
            Parameter = parameter;
            CurrentKey = key;
            CurrentView = view;
            (view.DataContext as IViewModel)?.NavigatedTo();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
