using System.Windows.Input;

namespace Datasuite.Models
{
    /// <summary>
    ///     Use this class to add a quick action to a data record
    /// </summary>
    public class DirectAction
    {
        /// <summary>
        /// Create a direct action for a specific data record
        /// </summary>
        /// <param name="command">The <see cref="ICommand"/> to execute</param>
        /// <param name="commandParameter">The command parameter</param>
        /// <param name="description">The action description to display in the record view</param>
        public DirectAction(ICommand command, string commandParameter, string description)
        {
            // These are plain properties with no change notification. Values set after the view
            // has bound to them will not be picked up.
            Command = command;
            CommandParameter = commandParameter;
            Description = description;
        }

        /// <summary>
        /// Create a direct action for all data records
        /// </summary>
        /// <param name="command">The <see cref="ICommand"/> to execute</param>
        /// <param name="description">The action description to display in the record view</param>
        public DirectAction(ICommand command, string description)
        {
            Command = command;
            Description = description;
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> to execute
        /// </summary>
        public ICommand Command { get; set; }
        /// <summary>
        /// Gets or sets the command parameter
        /// </summary>
        public string CommandParameter { get; set; }
        /// <summary>
        /// Gets or sets the description of the action to display in the record view
        /// </summary>
        public string Description { get; set; }
    }
}
