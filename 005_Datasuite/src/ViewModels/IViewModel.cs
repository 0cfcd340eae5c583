namespace Datasuite.ViewModels
{
    public enum ViewModelType
    {
        DeviceBased,
        GraphBased,
        Other
    }

    /// <summary>
    /// A screen's view model; the navigation service calls NavigatedTo and NavigatedFrom.
    /// </summary>
    public interface IViewModel
    {
        string Title { get; }

        ViewModelType ViewModelType { get; }

        void NavigatedTo();

        void NavigatedFrom();
    }
}
