using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BralaVik.Models
{
    /// <summary>
    /// Represents a progress bar step UI object.
    /// </summary>
    public class ProgressBarStep : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Typed as the Syncfusion progress bar step enum rather than a local one.
        /// </summary>
        private Syncfusion.XForms.ProgressBar.StepStatus _status;
        private string _primaryText;
        private string _secondaryText;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a progress bar step status.
        /// </summary>
        public Syncfusion.XForms.ProgressBar.StepStatus Status
        {
            get => _status;
            set
            {
                // Enum values compare by value, so assigning the current status again raises
                // nothing and the step is not redrawn.
                if (_status == value)
                    return;
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a progress bar step primary text.
        /// </summary>
        public string PrimaryText
        {
            get => _primaryText;
            set
            {
                // Ordinal comparison: a change of letter case alone counts as a change, and null
                // equals null.
                if (string.Equals(_primaryText, value, StringComparison.Ordinal))
                    return;
                _primaryText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a progress bar step secondary text.
        /// </summary>
        public string SecondaryText
        {
            get => _secondaryText;
            set
            {
                if (string.Equals(_secondaryText, value, StringComparison.Ordinal))
                    return;
                _secondaryText = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Without an argument, CallerMemberName supplies the calling property's name. With no
        /// subscribers nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
