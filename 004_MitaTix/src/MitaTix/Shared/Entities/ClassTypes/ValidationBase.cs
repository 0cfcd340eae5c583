using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace MitaTix.Shared.Entities.ClassTypes
{
    /// <summary>
    /// Holds validation errors per property name. A subclass fills ValidationErrors in
    /// ValidateAttributes and raises ErrorsChanged for each property it checked.
    /// </summary>
    public abstract class ValidationBase : INotifyDataErrorInfo
    {
        private readonly object _validationLock = new object();

        public Dictionary<string, List<string>> ValidationErrors { get; } = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get
            {
                lock (_validationLock)
                    return ValidationErrors.Any(x => x.Value != null && x.Value.Count > 0);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            lock (_validationLock)
            {
                if (string.IsNullOrEmpty(propertyName))
                    return ValidationErrors.Values.Where(x => x != null).SelectMany(x => x).ToList();
                return ValidationErrors.TryGetValue(propertyName, out var errors) && errors != null ? errors.ToList() : new List<string>();
            }
        }

        /// <summary>Runs ValidateAttributes off the calling thread; one validation runs at a time.</summary>
        public Task ValidateAsync() => Task.Run(() =>
        {
            lock (_validationLock)
                ValidateAttributes();
        });

        protected abstract void ValidateAttributes();

        protected void RaiseErrorsChanged(string propertyName) =>
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
}
