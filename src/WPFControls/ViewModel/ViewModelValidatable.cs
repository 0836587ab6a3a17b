/*
 * Implements INotifyDataErrorInfo over a map from property name to its error messages, for view
 * models whose subclasses set errors in Validate. AddError and ClearErrors are the only writers.
 * Each real change raises ErrorsChanged and then refreshes HasErrors and HasNoErrors, so bound
 * controls and command states update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelroLor.WPFControls.ViewModel
{
    public abstract class ViewModelValidatable : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                // An empty or null name returns every property's messages, which WPF reads as
                // errors for the whole object.
                return _errors.Values.SelectMany(messages => messages);
            }
 
            // An unknown property name yields null rather than an empty list.
            if (!_errors.TryGetValue(propertyName, out var result))
            {
                return null;
            }
 
            return result;
        }

        /// <summary>
        /// A key exists only while it holds at least one message, so the key count equals the
        /// number of properties in error.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;
        public bool HasNoErrors => !HasErrors;
        
        protected void AddError(string propertyName, string errorMessage)
        {
            if (!_errors.ContainsKey(propertyName))
            {
                _errors[propertyName] = new List<string>();
            }
 
            // Duplicate messages are dropped and raise no notification.
            if (!_errors[propertyName].Contains(errorMessage))
            {
                _errors[propertyName].Add(errorMessage);
                OnErrorsChanged(propertyName);
            }
        }
 
        protected void ClearErrors(string propertyName)
        {
            // Clearing a property with no errors raises nothing.
            if (_errors.Remove(propertyName))
            {
                OnErrorsChanged(propertyName);
            }
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(HasNoErrors));
        }

        public abstract void Validate();
    }
}
