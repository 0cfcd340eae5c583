using System;

namespace Datasuite.ViewModels.Dialogs
{
    public partial class CompensationViewModel
    {
        /// <summary>Keeps the records recorded in the last given number of days.</summary>
        private void SelectTimeDuration(double days)
        {
            RecordedBefore = null;
            RecordedAfter = DateTime.Now.AddDays(-days);
        }
    }
}
