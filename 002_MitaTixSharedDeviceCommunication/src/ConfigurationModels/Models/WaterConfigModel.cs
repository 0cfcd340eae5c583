/*
 * Holds a device's water-level and flow settings for editing. ReadAttributesFromDevice copies the
 * device values from IWaterConfiguration into the _read* snapshot fields and fills the channel
 * choice lists. The public properties hold the edited values and raise change notifications, and
 * IsDirty compares them with the snapshot. Validate records errors per property, and
 * SaveChangedAttributesToDevice writes the edited values back through the same interface. The
 * reset and default paths copy the snapshot back and clamp faulty values, so they rely on a prior
 * read and on the channel lists it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
	public class WaterConfigModel : ConfigModel
	{
		#region private attributes

		/// <summary>
		/// Absolute tolerance that IsDirty uses for every double setting.
		/// </summary>
		private const double ComparisonTolerance = 0.0001;

		/// <summary>
		/// Gravity put in place by SetDefaultIfFaultyValue when the current value is zero or
		/// negative.
		/// </summary>
		private const double DefaultGravity = 9.81;
		/// <summary>
		/// Density put in place by SetDefaultIfFaultyValue when the current value is zero or
		/// negative.
		/// </summary>
		private const double DefaultWaterDensity = 998;

		private readonly IValidationErrorMessages _errorMessages;

		private readonly IWaterConfiguration _waterConfiguration;
		private readonly IChannelProvider _channelProvider;
		private readonly IChannelNameService _channelNameService;

		/// <summary>
		/// Every known channel whose unit type is pressure. ReadAttributesFromDevice narrows this
		/// to the channels the device reports before offering them as choices.
		/// </summary>
		private readonly List<ChannelInfo> _pressureChannels;

		private bool _isWaterConfigActive;
		private DeviceCalculationType _calculationType;
		private double _installationLength;
		private double _heightOfWellheadAboveSeaLevel;
		private double _offset;
		private double _density;
		private double _gravity;
		private double _formFactor;
		private double _formWidth;
		private double _formAngle;
		private double _wallHeight;

		private ChannelInfo _selectedHydrostaticPressure;
		private ChannelInfo _selectedBarometricPressure;

		/// <summary>
		/// Channel types read from the device, taken from the device's available channel array at
		/// the stored positions.
		/// </summary>
		private ChannelType _readSelectedHydrostaticPressure;
		private ChannelType _readSelectedBarometricPressure;

		private bool _readIsWaterConfigActive;
		/// <summary>
		/// Whether the device had pressure compensation on. When false, the reset and default paths
		/// ignore _readSelectedBarometricPressure and use NoChannel instead.
		/// </summary>
		private bool _readCompensatePressure;

		/// <summary>
		/// Snapshot of the device values from the last read. Dirty checks, resets and
		/// calculation-type changes compare against these values or copy them back.
		/// </summary>
		private DeviceCalculationType _readCalculationType;
		private double _readInstallationLength;
		private double _readHeightOfWellheadAboveSeaLevel;
		private double _readOffset;
		private double _readDensity;
		private double _readGravity;
		private double _readFormFactor;
		private double _readFormWidth;
		private double _readFormAngle;
		private double _readWallHeight;

		#endregion

		#region constructors

		/// <summary>
		/// Deviceless constructor: the channel catalogue comes from ChannelInfo.GetChannels() and
		/// not from the name service.
		/// </summary>
		public WaterConfigModel([NotNull] ILogger logger,
			IValidationErrorMessages errorMessages,
			IWaterConfiguration waterConfiguration,
			IChannelProvider channelProvider,
			IChannelNameService channelNameService)
			: base(logger)
		{
			_errorMessages = errorMessages;
			_waterConfiguration = waterConfiguration;
			_channelProvider = channelProvider;
			_channelNameService = channelNameService;

			// Kept as a fixed list, so later filtering by the device's channels does not run this
			// query again.
			_pressureChannels = ChannelInfo.GetChannels().Where(x => x.UnitType == UnitType.Pressure).ToList();

			// Both selections start on the NoChannel entry, or null if the catalogue has none, so
			// UseBarometricPressure reads false until a load selects channels.
			_selectedHydrostaticPressure = ChannelInfo.GetChannels().FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
			_selectedBarometricPressure = ChannelInfo.GetChannels().FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
		}

		public WaterConfigModel([NotNull] ILogger logger,
			[NotNull] IDevice device,
			IValidationErrorMessages errorMessages,
			IWaterConfiguration waterConfiguration,
			IChannelProvider channelProvider,
			IChannelNameService channelNameService)
			: base(logger, device)
		{
			_errorMessages = errorMessages;
			_waterConfiguration = waterConfiguration;
			_channelProvider = channelProvider;
			_channelNameService = channelNameService;

			// Same set-up as the deviceless constructor, but the channel entries come from the
			// name service for this device.
			_pressureChannels = _channelNameService.GetChannelsWithNames(device).Where(x => x.UnitType == UnitType.Pressure).ToList();

			_selectedHydrostaticPressure = _channelNameService.GetChannelsWithNames(device).FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
			_selectedBarometricPressure = _channelNameService.GetChannelsWithNames(device).FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
		}

		#endregion

		#region properties

		public override bool IsDirty
		{
			get
			{
				// Dirty is only reported after a load. Doubles compare within ComparisonTolerance,
				// so 1.00005 against a read 1.0 counts as unchanged. The barometric channel counts
				// as changed when it differs from the read one, which is NoChannel when the device
				// had pressure compensation off.
				if (HasLoaded
					&& (IsWaterConfigActive != _readIsWaterConfigActive
						|| CalculationType != _readCalculationType
						|| SelectedHydrostaticPressure?.ChannelType != _readSelectedHydrostaticPressure
						|| SelectedBarometricPressure?.ChannelType != (_readCompensatePressure ? _readSelectedBarometricPressure : ChannelType.NoChannel)
						|| (Math.Abs(InstallationLength - _readInstallationLength) > ComparisonTolerance)
						|| (Math.Abs(HeightOfWellheadAboveSeaLevel - _readHeightOfWellheadAboveSeaLevel) > ComparisonTolerance)
						|| (Math.Abs(Offset - _readOffset) > ComparisonTolerance)
						|| (Math.Abs(FormFactor - _readFormFactor) > ComparisonTolerance)
						|| (Math.Abs(FormWidth - _readFormWidth) > ComparisonTolerance)
						|| (Math.Abs(FormAngle - _readFormAngle) > ComparisonTolerance)
						|| (Math.Abs(WallHeight - _readWallHeight) > ComparisonTolerance)
						|| (Math.Abs(Density - _readDensity) > ComparisonTolerance)
						|| (Math.Abs(Gravity - _readGravity) > ComparisonTolerance))
					) return true;

				return false;
			}
		}

		public bool IsWaterConfigActive
		{
			get => _isWaterConfigActive;
			set
			{
				_isWaterConfigActive = value;
				OnPropertyChanged(nameof(IsWaterConfigActive));
				// Turning the configuration off throws away every edit: all settings return to the
				// device snapshot and then pass through the fault defaults.
				if(_isWaterConfigActive == false)
				{
					ResetAllAttributes();
					SetDefaultIfFaultyValue();
				}
			}
		}

		public DeviceCalculationType CalculationType
		{
			get => _calculationType;
			set
			{
				_calculationType = value;
				OnPropertyChanged(nameof(CalculationType));
				// Each assignment, including the one inside SetDefaultIfFaultyValue, resets the
				// settings the new type does not use and runs the fault defaults again.
				ResetForCalculationType(_calculationType);
			}
		}

		public double InstallationLength
		{
			get => _installationLength;
			set
			{
				_installationLength = value;
				OnPropertyChanged(nameof(InstallationLength));
			}
		}

		public double HeightOfWellheadAboveSeaLevel
		{
			get => _heightOfWellheadAboveSeaLevel;
			set
			{
				_heightOfWellheadAboveSeaLevel = value;
				OnPropertyChanged(nameof(HeightOfWellheadAboveSeaLevel));
			}
		}

		public double Offset
		{
			get => _offset;
			set
			{
				_offset = value;
				OnPropertyChanged(nameof(Offset));
			}
		}

		public double Density
		{
			get => _density;
			set
			{
				_density = value;
				OnPropertyChanged(nameof(Density));
			}
		}

		public double Gravity
		{
			get => _gravity;
			set
			{
				_gravity = value;
				OnPropertyChanged(nameof(Gravity));
			}
		}

		public double FormFactor
		{
			get => _formFactor;
			set
			{
				_formFactor = value;
				OnPropertyChanged(nameof(FormFactor));
			}
		}

		public double FormWidth
		{
			get => _formWidth;
			set
			{
				_formWidth = value;
				OnPropertyChanged(nameof(FormWidth));
			}
		}

		public double FormAngle
		{
			get => _formAngle;
			set
			{
				_formAngle = value;
				OnPropertyChanged(nameof(FormAngle));
			}
		}

		public double WallHeight
		{
			get => _wallHeight;
			set
			{
				_wallHeight = value;
				OnPropertyChanged(nameof(WallHeight));
			}
		}

		/// <summary>
		/// Hydrostatic choices for the device, set by ReadAttributesFromDevice and null before
		/// that.
		/// </summary>
		public List<ChannelInfo> HydrostaticPressure { get; set; }

		public ChannelInfo SelectedHydrostaticPressure
		{
			get => _selectedHydrostaticPressure;
			set
			{
				_selectedHydrostaticPressure = value;
				OnPropertyChanged(nameof(SelectedHydrostaticPressure));
				// Selecting a compensated or drift channel also replaces the barometric selection,
				// which raises its own notifications.
				HandleBarometricPressure();
			}
		}

		/// <summary>
		/// Barometric choices, the same pressure channels as HydrostaticPressure plus a trailing
		/// NoChannel entry for "none".
		/// </summary>
		public List<ChannelInfo> BarometricPressure { get; set; }

		public ChannelInfo SelectedBarometricPressure
		{
			get => _selectedBarometricPressure;
			set
			{
				_selectedBarometricPressure = value;
				// Notifies both SelectedBarometricPressure and the derived UseBarometricPressure.
				BarometricPressureChanged();
			}
		}

		public bool UseBarometricPressure
		{
			get => SelectedBarometricPressure.ChannelType != ChannelType.NoChannel;
			// True selects the first entry in BarometricPressure whose unit type is pressure, and
			// false selects the NoChannel entry added at read time. Both give null while
			// BarometricPressure is null.
			set => SelectedBarometricPressure = value ? BarometricPressure?.FirstOrDefault(x => x.UnitType == UnitType.Pressure) : BarometricPressure?.FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
		}

		#endregion

		#region private methods

		private void BarometricPressureChanged()
		{
			OnPropertyChanged(nameof(SelectedBarometricPressure));
			OnPropertyChanged(nameof(UseBarometricPressure));
		}

		private void HandleBarometricPressure()
		{
			OnPropertyChanged(nameof(IsHydrostaticCompensated));
			if (IsHydrostaticCompensated)
			{
				// Picking a compensated hydrostatic channel re-chooses the barometric one as a reset
				// does: the barometric channel read from the device when it had compensation on,
				// else NoChannel.
				SelectedBarometricPressure = _readCompensatePressure ? _channelNameService.GetChannelsWithNames(Device).FirstOrDefault(x => x.ChannelType == _readSelectedBarometricPressure)
					: _channelNameService.GetChannelsWithNames(Device).FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
			}
		}

		/// <summary>
		/// A hydrostatic channel of type CompensatedChannel or PtcDrift counts as compensated.
		/// Saving then writes no barometric channel, and the validation that the two channels
		/// differ is skipped.
		/// </summary>
		public bool IsHydrostaticCompensated => SelectedHydrostaticPressure?.ChannelType == ChannelType.CompensatedChannel
			|| SelectedHydrostaticPressure?.ChannelType == ChannelType.PtcDrift;

		/// <summary>
		/// Reads every setting into the snapshot fields, then builds the channel lists from the
		/// channel types the device reports.
		/// </summary>
		protected override void ReadAttributesFromDevice()
		{
			//Bool
			_readIsWaterConfigActive = _waterConfiguration.IsWaterActive(Device);

			//Double
			_readCalculationType = _waterConfiguration.ReadWaterCalculationType(Device);
			_readInstallationLength = _waterConfiguration.ReadInstallationLength(Device);
			_readHeightOfWellheadAboveSeaLevel = _waterConfiguration.ReadHeightAboveSeaLevel(Device);
			_readOffset = _waterConfiguration.ReadOffset(Device);
			_readDensity = _waterConfiguration.ReadDensity(Device);
			_readGravity = _waterConfiguration.ReadGravity(Device);
			_readFormFactor = _waterConfiguration.ReadFormFactor(Device);
			_readFormWidth = _waterConfiguration.ReadFormWidth(Device);
			_readFormAngle = _waterConfiguration.ReadFormAngle(Device);
			_readWallHeight = _waterConfiguration.ReadRelativeWallHeight(Device);
			// The compensation flag is read on its own, so a barometric position is stored even
			// when compensation is off.
			_readCompensatePressure = _waterConfiguration.ReadCompensatePressure(Device);

			// The device stores channels as positions in this array, so every read and write of a
			// channel goes through it.
			var channels = _channelProvider.ReadAvailableChannelsFromDevice(Device);

			//Selection hydrostatic pressure
			var hydrostaticChannelArrayPosition = _waterConfiguration.ReadHydrostaticChannel(Device);
			// A position past the end of the array leaves the earlier snapshot value, or the enum
			// default on the first read. For example, position 5 with 4 channels changes nothing.
			if (channels.Length > hydrostaticChannelArrayPosition)
			{
				_readSelectedHydrostaticPressure = channels[hydrostaticChannelArrayPosition];
			}

			//Selection barometric pressure
			var barometricChannelArrayPosition = _waterConfiguration.ReadBarometricChannel(Device);
			if (channels.Length > barometricChannelArrayPosition)
			{
				_readSelectedBarometricPressure = channels[barometricChannelArrayPosition];
			}

			// Keeps only catalogue pressure channels that the device reports. The query is lazy
			// and runs once for each ToList below.
			var pressureChannels = _pressureChannels.Where(x => channels.Contains(x.ChannelType));
			HydrostaticPressure = pressureChannels.ToList();
			BarometricPressure = pressureChannels.ToList();
			// NoChannel goes only into the barometric list, so "no barometric channel" is offered
			// there but never for hydrostatic.
			BarometricPressure.Add(_channelNameService.GetChannelsWithNames(Device).FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel));
		}

		/// <summary>
		/// Writes the edited settings to the device. Only activation depends on a change; the
		/// channel, calculation-type and common values are written on every save.
		/// </summary>
		protected override void SaveChangedAttributesToDevice()
		{
			// The activate or deactivate call is made only when the flag differs from the
			// snapshot.
			if (_readIsWaterConfigActive != IsWaterConfigActive)
			{
				if (IsWaterConfigActive)
				{
					_waterConfiguration.ActivateWater(Device);
				}
				else
				{
					_waterConfiguration.DeactivateWater(Device);
				}
			}

			var readAvailableChannelsFromDevice = _channelProvider.ReadAvailableChannelsFromDevice(Device);
			// Turns the selected channel types back into positions in the device's current channel
			// array, the same format ReadAttributesFromDevice decodes.
			var positionFromHydrostaticChannel = Array.IndexOf(readAvailableChannelsFromDevice, _selectedHydrostaticPressure.ChannelType);
			var positionFromBarometricChannel = Array.IndexOf(readAvailableChannelsFromDevice, _selectedBarometricPressure.ChannelType);

			_waterConfiguration.WriteHydrostaticChannel(Device, positionFromHydrostaticChannel);
			// With a compensated hydrostatic channel or no barometric channel, position 0 and
			// compensation off are written. Otherwise the barometric position is written with
			// compensation on.
			if (IsHydrostaticCompensated || SelectedBarometricPressure?.ChannelType == ChannelType.NoChannel)
			{
				_waterConfiguration.WriteBarometricChannel(Device, 0);
				_waterConfiguration.WriteCompensatePressure(Device, false);
			}
			else
			{
				_waterConfiguration.WriteBarometricChannel(Device, positionFromBarometricChannel);
				_waterConfiguration.WriteCompensatePressure(Device, true);
			}

			_waterConfiguration.WriteCalculationType(Device, CalculationType);
			// Values are stored as float, so a double such as 0.1 is saved as the nearest
			// single-precision value.
			_waterConfiguration.WriteOffset(Device, (float)Offset);
			_waterConfiguration.WriteDensity(Device, (float)Density);
			_waterConfiguration.WriteGravity(Device, (float)Gravity);

			// Only the settings the calculation type uses are written. Depth adds nothing to the
			// common values. Unknown and SelectCalculationType throw here, after the channel and
			// common values have already been written.
			switch (CalculationType)
			{
				case DeviceCalculationType.Level:
					_waterConfiguration.WriteInstallationLength(Device, (float)InstallationLength);
					break;
				case DeviceCalculationType.LevelFlow:
					_waterConfiguration.WriteInstallationLength(Device, (float)InstallationLength);
					_waterConfiguration.WriteHeightAboveSeaLevel(Device, (float)HeightOfWellheadAboveSeaLevel);
					break;
				case DeviceCalculationType.FlowTabulatedFormWidth:
					_waterConfiguration.WriteFormFactor(Device, (float)FormFactor);
					_waterConfiguration.WriteFormWidth(Device, (float)FormWidth);
					_waterConfiguration.WriteRelativeWallHeight(Device, (float)WallHeight);
					break;
				case DeviceCalculationType.FlowTabulatedFormAngle:
					_waterConfiguration.WriteFormFactor(Device, (float)FormFactor);
					_waterConfiguration.WriteFormAngle(Device, (float)FormAngle);
					_waterConfiguration.WriteRelativeWallHeight(Device, (float)WallHeight);
					break;
				case DeviceCalculationType.FlowTheoreticalFormWidth:
					_waterConfiguration.WriteFormFactor(Device, (float)FormFactor);
					_waterConfiguration.WriteFormWidth(Device, (float)FormWidth);
					_waterConfiguration.WriteRelativeWallHeight(Device, (float)WallHeight);
					break;
				case DeviceCalculationType.Depth:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// For each checked property, the existing error list is reused and cleared so earlier
		/// errors disappear. Errors-changed is raised even when the list ends up empty.
		/// </summary>
		protected override void Validate()
		{
			if (!ValidationErrors.TryGetValue(nameof(CalculationType), out var nameList)) nameList = new List<string>();
			else nameList.Clear();
			if (CalculationType == DeviceCalculationType.Unknown) nameList.Add(_errorMessages.UnknownCalculationType);
			if (CalculationType == DeviceCalculationType.SelectCalculationType)
				nameList.Add(_errorMessages.SelectACalculationType);
			ValidationErrors[nameof(CalculationType)] = nameList;
			RaiseErrorsChanged(nameof(CalculationType));

			if (!ValidationErrors.TryGetValue(nameof(Density), out var densityList)) densityList = new List<string>();
			else densityList.Clear();
			// Zero counts as invalid as well, so Density 0 gives an error. SetDefaultIfFaultyValue
			// would replace that same value with 998.
			if (Density <= 0) densityList.Add(_errorMessages.DensityMustBeBiggerThanZero);
			ValidationErrors[nameof(Density)] = densityList;
			RaiseErrorsChanged(nameof(Density));

			if (!ValidationErrors.TryGetValue(nameof(Gravity), out var gravityList)) gravityList = new List<string>();
			else gravityList.Clear();
			if (Gravity <= 0) gravityList.Add(_errorMessages.GravityMustBeBiggerThanZero);
			ValidationErrors[nameof(Gravity)] = gravityList;
			RaiseErrorsChanged(nameof(Gravity));

			if (!ValidationErrors.TryGetValue(nameof(SelectedBarometricPressure), out var barometricChannelList)) barometricChannelList = new List<string>();
			else barometricChannelList.Clear();
			// The two selections are compared with ==. The check applies only when a barometric
			// channel is in use and the hydrostatic channel is not compensated.
			if (!IsHydrostaticCompensated && UseBarometricPressure && SelectedBarometricPressure == SelectedHydrostaticPressure)
				barometricChannelList.Add(_errorMessages.BarometricChannelMustBeDifferent);
			ValidationErrors[nameof(SelectedBarometricPressure)] = barometricChannelList;
			RaiseErrorsChanged(nameof(SelectedBarometricPressure));
		}

		/// <summary>
		/// Setting the flag first means that, when the snapshot says inactive, the setter has
		/// already reset the settings before the reset and defaults below run again.
		/// </summary>
		protected override void ResetAttributes()
		{
			IsWaterConfigActive = _readIsWaterConfigActive;
			ResetAllAttributes();
			SetDefaultIfFaultyValue();
		}

		/// <summary>
		/// Copies the snapshot back into every property through the setters, so change
		/// notifications and the setters' follow-up logic all run.
		/// </summary>
		private void ResetAllAttributes()
		{
			// Set first, because its setter resets settings by type and would otherwise overwrite
			// the values restored below.
			CalculationType = _readCalculationType;

			SelectedHydrostaticPressure = _channelNameService.GetChannelsWithNames(Device).FirstOrDefault(x => x.ChannelType == _readSelectedHydrostaticPressure);
			// The barometric channel is restored only if the device had compensation on; otherwise
			// NoChannel is selected.
			SelectedBarometricPressure = _readCompensatePressure ? _channelNameService.GetChannelsWithNames(Device).FirstOrDefault(x => x.ChannelType == _readSelectedBarometricPressure)
				: _channelNameService.GetChannelsWithNames(Device).FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);

			FormFactor = _readFormFactor;
			FormWidth = _readFormWidth;
			FormAngle = _readFormAngle;
			WallHeight = _readWallHeight;

			ResetWaterLevelAttributes();
		}

		/// <summary>
		/// Restores the level-related values and the density and gravity that every calculation
		/// type writes.
		/// </summary>
		private void ResetWaterLevelAttributes()
		{
			InstallationLength = _readInstallationLength;
			HeightOfWellheadAboveSeaLevel = _readHeightOfWellheadAboveSeaLevel;
			Offset = _readOffset;

			Density = _readDensity;
			Gravity = _readGravity;
		}

		/// <summary>
		/// Restores the device values for the settings the new type does not use and keeps edits to
		/// the rest. For example, switching to Level restores the height above sea level but keeps
		/// an edited installation length. LevelFlow and the other types not listed restore nothing.
		/// </summary>
		private void ResetForCalculationType(DeviceCalculationType type)
		{
			switch (type)
			{
				case DeviceCalculationType.Depth:
					InstallationLength = _readInstallationLength;
					HeightOfWellheadAboveSeaLevel = _readHeightOfWellheadAboveSeaLevel;
					break;
				case DeviceCalculationType.Level:
					HeightOfWellheadAboveSeaLevel = _readHeightOfWellheadAboveSeaLevel;
					break;
				case DeviceCalculationType.FlowTheoreticalFormWidth:
				case DeviceCalculationType.FlowTabulatedFormAngle:
				case DeviceCalculationType.FlowTabulatedFormWidth:
					ResetWaterLevelAttributes();
					break;
			}

			// Runs for every type. When it replaces SelectCalculationType with Depth, the setter
			// comes back here once with Depth, and the condition no longer holds.
			SetDefaultIfFaultyValue();
		}

		/// <summary>
		/// Chooses the hydrostatic channel read from the device. If the device had NoChannel, or
		/// the type is not in the name service list, it falls back to the first entry of
		/// HydrostaticPressure, which must already be filled by ReadAttributesFromDevice.
		/// </summary>
		private void SetDefaultChannels()
		{
			var channels = _channelNameService.GetChannelsWithNames(Device);

			var defaultHydrostaticPressure =
				_readSelectedHydrostaticPressure != ChannelType.NoChannel ? channels
						.FirstOrDefault(x => x.ChannelType == _readSelectedHydrostaticPressure)
					: null;
			SelectedHydrostaticPressure = defaultHydrostaticPressure ?? channels.FirstOrDefault(x => x.ChannelType == HydrostaticPressure.FirstOrDefault()?.ChannelType);
			// Set after the hydrostatic selection, so this choice wins over the one made by
			// HandleBarometricPressure.
			SelectedBarometricPressure = _readCompensatePressure ? channels.FirstOrDefault(x => x.ChannelType == _readSelectedBarometricPressure)
				: channels.FirstOrDefault(x => x.ChannelType == ChannelType.NoChannel);
		}

		/// <summary>
		/// Replaces values the device would reject. SelectCalculationType becomes Depth, negative
		/// form and length values become 0, and zero or negative density and gravity take the
		/// defaults. For example, Density -5 becomes 998 and Gravity 0 becomes 9.81.
		/// </summary>
		private void SetDefaultIfFaultyValue()
		{
			if (CalculationType == DeviceCalculationType.SelectCalculationType)
			{
				CalculationType = DeviceCalculationType.Depth;
			}

			SetDefaultChannels();

			// Zero is kept for these, unlike density and gravity.
			FormFactor = FormFactor < 0 ? 0 : FormFactor;
			FormWidth = FormWidth < 0 ? 0 : FormWidth;
			FormAngle = FormAngle < 0 ? 0 : FormAngle;
			WallHeight = WallHeight < 0 ? 0 : WallHeight;

			InstallationLength = InstallationLength < 0 ? 0 : InstallationLength;
			Offset = Offset < 0 ? 0 : Offset;
			Density = Density <= 0 ? DefaultWaterDensity : Density;
			Gravity = Gravity <= 0 ? DefaultGravity : Gravity;
		}

		/// <summary>
		/// Raises change notifications for every bindable property, including the derived
		/// IsHydrostaticCompensated, UseBarometricPressure and IsDirty, which have no setter of
		/// their own.
		/// </summary>
		protected override void PropertyChangedAllAttributes()
		{
			OnPropertyChanged(nameof(IsWaterConfigActive));

			OnPropertyChanged(nameof(CalculationType));
			OnPropertyChanged(nameof(InstallationLength));
			OnPropertyChanged(nameof(HeightOfWellheadAboveSeaLevel));
			OnPropertyChanged(nameof(Offset));
			OnPropertyChanged(nameof(Density));
			OnPropertyChanged(nameof(Gravity));
			OnPropertyChanged(nameof(FormFactor));
			OnPropertyChanged(nameof(FormWidth));
			OnPropertyChanged(nameof(FormAngle));
			OnPropertyChanged(nameof(WallHeight));

			OnPropertyChanged(nameof(SelectedHydrostaticPressure));
			OnPropertyChanged(nameof(SelectedBarometricPressure));
			OnPropertyChanged(nameof(IsHydrostaticCompensated));
			OnPropertyChanged(nameof(HydrostaticPressure));
			OnPropertyChanged(nameof(BarometricPressure));
			OnPropertyChanged(nameof(UseBarometricPressure));

			OnPropertyChanged(nameof(IsDirty));
		}

		#endregion
	}
}
