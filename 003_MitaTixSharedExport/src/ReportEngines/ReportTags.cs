/*
 * Names of the placeholder tags a report template may contain, with each property returning a
 * string identical to its own name. OverflowSummaryEngine passes them to ReplacePlaceholderTag
 * when filling a Word document.
 */
namespace MitaTix.Shared.Export.ReportEngines
{
    public static class ReportTags
    {
		/// <summary>
		/// Device tags and the record name are filled from the measurement header, and the type
		/// text comes from the device info lookup of the type number.
		/// </summary>
		public static string DeviceName { get { return "DeviceName"; } }
		public static string DeviceSerialNumber { get { return "DeviceSerialNumber"; } }
		public static string DeviceUniqueSerialNumber { get { return "DeviceUniqueSerialNumber"; } }
		public static string DeviceTypeNumber { get { return "DeviceTypeNumber"; } }
		public static string DeviceTypeText { get { return "DeviceTypeText"; } }
		public static string RecordName { get { return "RecordName"; } }

		/// <summary>
		/// Calculation tags describe the single overflow calculation. Parameter tags carry values
		/// as GetCalculationParameterWithUnit formats them, and OverflowType is Poleni, Thomson,
		/// Venturi or empty.
		/// </summary>
		public static string CalculationName { get { return "CalculationName"; } }
		public static string CalculationDescription { get { return "CalculationDescription"; } }
		public static string CalculationFormFactor { get { return "CalculationFormFactor"; } }
		public static string CalculationFormWidth { get { return "CalculationFormWidth"; } }
		public static string CalculationFormAngle { get { return "CalculationFormAngle"; } }
		public static string CalculationWallHeight { get { return "CalculationWallHeight"; } }
		public static string CalculationGravity { get { return "CalculationGravity"; } }
		public static string CalculationDensity { get { return "CalculationDensity"; } }
		public static string CalculationOffset { get { return "CalculationOffset"; } }
		public static string OverflowType { get { return "OverflowType"; } }

		public static string RecordDate { get { return "RecordDate"; } }
		public static string RecordTime { get { return "RecordTime"; } }
		public static string RecordDateTime { get { return "RecordDateTime"; } }
		public static string RecordComment { get { return "RecordComment"; } }

		/// <summary>
		/// Current tags use the time the report is filled, localized like the record tags, except
		/// CurrentDateTimeUTC, which stays in UTC.
		/// </summary>
		public static string CurrentDate { get { return "CurrentDate"; } }
		public static string CurrentTime { get { return "CurrentTime"; } }
		public static string CurrentDateTime { get { return "CurrentDateTime"; } }
		public static string CurrentDateTimeUTC { get { return "CurrentDateTimeUTC"; } }

		/// <summary>
		/// Replaced by a generated table document rather than a string.
		/// </summary>
		public static string OverflowSummaryTable { get { return "OverflowSummaryTable"; } }
    }
}
