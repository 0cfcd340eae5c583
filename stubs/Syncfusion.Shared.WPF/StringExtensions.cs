// Stand-in for Syncfusion.Shared.WPF: the string extension that Datasuite calls.
namespace Syncfusion.Windows.Shared
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
