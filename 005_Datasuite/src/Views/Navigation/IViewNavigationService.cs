namespace Datasuite.Views.Navigation
{
    public interface IViewNavigationService
    {
        /// <summary>The parameter passed with the last navigation, or null.</summary>
        object Parameter { get; }

        bool CanNavigate { get; }

        void NavigateTo(string key);

        void NavigateTo(string key, object parameter);

        void GoBack();
    }
}
