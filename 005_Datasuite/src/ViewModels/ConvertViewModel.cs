/*
 * Conversion screen view model with a title taken from resources, a graph-based view type, and
 * navigation hooks that do nothing.
 */
namespace Datasuite.ViewModels
{
    using Models;

    public class ConvertViewModel : IViewModel
    {
        /// <summary>
        /// The title is read from the resources class on every access rather than stored in a
        /// field.
        /// </summary>
        public string Title { get => Datasuite.Properties.Resources.Title_Convert; }

        /// <inheritdoc />
        public ViewModelType ViewModelType => ViewModelType.GraphBased;

        /// <inheritdoc />
        public void NavigatedTo()
        {
        }

        /// <inheritdoc />
        public void NavigatedFrom()
        {
        }
    }
}
