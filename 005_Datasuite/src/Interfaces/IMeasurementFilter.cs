using System;
using System.Windows.Input;

namespace Datasuite.Interfaces
{
    /// <summary>
    /// A record list filtered by text and by recording time.
    /// </summary>
    public interface IMeasurementFilter
    {
        string RecordFilterText { get; set; }
        DateTime? RecordedAfter { get; set; }
        DateTime? RecordedBefore { get; set; }

        /// <summary>Keeps the records of the last given number of days.</summary>
        ICommand SelectTimeDurationCommand { get; }
    }

    /// <summary>
    /// A form that sets the form factor of an overflow calculation.
    /// </summary>
    public interface ISetFormFactor
    {
        ICommand SetFormFactorCommand { get; }
    }
}
