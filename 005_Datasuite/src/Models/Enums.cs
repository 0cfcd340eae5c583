namespace Datasuite.Models
{
    /// <summary>State of the device search on a port.</summary>
    public enum Search
    {
        IsSearching,
        IsStopped,
        FoundDevice,
        FoundNoDevice,
        FoundPortProblem
    }

    public enum CommandOption
    {
        Yes,
        No
    }
}

namespace Datasuite.Models.ChartSettings
{
    public enum GraphType
    {
        Line,
        Scatter,
        Columns,
        Area,
        Spline
    }

    /// <summary>How the trackball tooltip shows values.</summary>
    public enum LabelMode
    {
        Float
    }
}

namespace Datasuite.ViewModels.DeviceConfig
{
    public enum NewEventDialogSlides
    {
        EventType,
        EventDetails,
        NewDialog
    }
}
