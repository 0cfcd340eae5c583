/*
 * Backs a dialog for choosing and configuring a channel calculation for a recorded measurement.
 * One calculation model is kept for each calculation type, and SelectedCalculationType decides
 * which of them GetCurrentCalculation returns as a MeasurementFileFormatChannelCalculation. Both
 * full constructors set the selection (and, when editing, the stored calculation) first and then
 * call Initialize. Initialize reads the device's channels from IChannelNameService, filters them
 * to those present in the record header, and builds every model through InitializeModels.
 * InitializeModels needs that order because it switches on the selection to replace one default
 * model with a model built from the stored calculation. UpdateHeader later refreshes only the
 * channel lists, and SetFormFactorCommand writes a form factor into the selected overflow model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Datasuite.Annotations;
using GalaSoft.MvvmLight.CommandWpf;
using Datasuite.Interfaces;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;

namespace Datasuite.ViewModels.Dialogs
{
   /// <summary>
   /// Each property setter ignores an assignment equal to the current value and otherwise raises
   /// PropertyChanged with its own name, so bound views follow every replaced list or model.
   /// </summary>
   public class ChannelCalculationViewModel : INotifyPropertyChanged, ISetFormFactor
   {
      private CalculationType _selectedCalculationType;
      /// <summary>
      /// Holds the device channels whose channel type appears in the header's
      /// MeasurementDefinitionsInBody; _recordPressureChannelInfos holds the subset of those with
      /// pressure units.
      /// </summary>
      private List<ChannelInfo> _recordChannelInfos;
      private List<ChannelInfo> _recordPressureChannelInfos;
      private List<CalculationType> _calculationTypes;
      private MeasurementFileFormatHeader _recordHeader;
      private IChannelNameService _channelNameService;
      /// <summary>
      /// One model per calculation type lives for the whole dialog, so switching
      /// SelectedCalculationType back and forth returns to the same instances and the values set on
      /// them.
      /// </summary>
      private HeightOfWaterChannelCalculationModel _heightOfWaterCalculationModel;
      private DepthToWaterChannelCalculationModel _depthToWaterCalculationModel;
      private HeightOfWaterAboveSeaChannelCalculationModel _heightOfWaterAboveSeaCalculationModel;
      private OffsetChannelCalculationModel _offsetCalculationModel;
      private OverflowPoleniChannelCalculationModel _overflowPoleniCalculationModel;
      private OverflowThomsonChannelCalculationModel _overflowThomsonCalculationModel;
      private OverflowVenturiChannelCalculationModel _overflowVenturiCalculationModel;
      private ForceChannelCalculationModel _forceCalculationModel;

      /// <summary>
      /// Initialize is not called here, so the service, header, channel lists and models stay null;
      /// only the Unknown selection, for which GetCurrentCalculation returns null, works without
      /// them.
      /// </summary>
      public ChannelCalculationViewModel()
      {
         SelectedCalculationType = CalculationType.Unknown;
      }

      public ChannelCalculationViewModel(IChannelNameService channelNameService, MeasurementFileFormatHeader recordHeader)
      {
         // With Unknown selected, the switch in InitializeModels keeps all the default models,
         // since there is no stored calculation to load.
         SelectedCalculationType = CalculationType.Unknown;
         Initialize(channelNameService, recordHeader);
      }

      /// <summary>  Initializes the view model with the given calculation. </summary>
      /// <param name="channelCalculation"> Calculation to initialize view model with. </param>
      public ChannelCalculationViewModel(IChannelNameService channelNameService, MeasurementFileFormatHeader recordHeader, MeasurementFileFormatChannelCalculation channelCalculation)
      {
         // Both assignments must come before Initialize, because InitializeModels reads the
         // selection to pick which model to rebuild from ChannelCalculation.
         ChannelCalculation = channelCalculation;
         // A CalculationTypeId that is not a defined CalculationType reaches the default branch in
         // InitializeModels and throws ArgumentOutOfRangeException, so construction fails.
         SelectedCalculationType = (CalculationType)channelCalculation.CalculationTypeId;
         Initialize(channelNameService, recordHeader);
      }

      private void Initialize(IChannelNameService channelNameService, MeasurementFileFormatHeader recordHeader)
      {
         RecordHeader = recordHeader;
         ChannelNameService = channelNameService;
         // The device type is resolved from the header's DeviceType through DeviceInfo and passed
         // with the serial number, so the list covers the device as a whole before the header
         // filter below.
         var channelInfos = channelNameService.GetChannelsWithNames(recordHeader.UniqueSerialNumber, DeviceInfo.GetInfo(recordHeader.DeviceType).DeviceType);

         // Keeps a channel only when its ChannelType, as an int, is listed in
         // MeasurementDefinitionsInBody; for example, definitions [1, 4] and channel types 1, 2
         // and 4 leave channels 1 and 4, in the service's order.
         RecordChannelInfos = channelInfos.Where(x => recordHeader.MeasurementDefinitionsInBody.Any(y => y == (int)x.ChannelType)).ToList();
         // Uses the same filter plus UnitType == Pressure, so this list is always a subset of
         // RecordChannelInfos.
         RecordPressureChannelInfos = channelInfos.Where(x => recordHeader.MeasurementDefinitionsInBody.Any(y => (y == (int)x.ChannelType && x.UnitType == UnitType.Pressure))).ToList();
         // Offers every enum value except OverflowVenturi, Unknown included. The Venturi model is
         // still built and still handled by GetCurrentCalculation, so a stored Venturi calculation
         // can be selected through the editing constructor and returned.
         CalculationTypes = Enum.GetValues(typeof(CalculationType)).Cast<CalculationType>().Where(x => x != CalculationType.OverflowVenturi).ToList();
         // Runs last because it reads RecordHeader, ChannelNameService, RecordChannelInfos,
         // SelectedCalculationType and ChannelCalculation, all set before this point.
         InitializeModels();
      }

      public List<ChannelInfo> RecordChannelInfos
      {
         get => _recordChannelInfos;
         private set
         {
            // List does not override Equals, so this compares references; each ToList call yields
            // a new list, so every refresh raises PropertyChanged.
            if (Equals(_recordChannelInfos, value))
               return;

            _recordChannelInfos = value;
            OnPropertyChanged();
         }
      }

      public List<ChannelInfo> RecordPressureChannelInfos
      {
         get => _recordPressureChannelInfos;
         private set
         {
            if (Equals(_recordPressureChannelInfos, value))
               return;

            _recordPressureChannelInfos = value;
            OnPropertyChanged();
         }
      }

      public List<CalculationType> CalculationTypes
      {
         get => _calculationTypes;
         private set
         {
            if (Equals(_calculationTypes, value))
               return;

            _calculationTypes = value;
            OnPropertyChanged();
         }
      }

      public MeasurementFileFormatHeader RecordHeader
      {
         get => _recordHeader;
         private set
         {
            if (Equals(_recordHeader, value))
               return;

            _recordHeader = value;
            OnPropertyChanged();
         }
      }

      /// <summary>
      /// Set only by the editing constructor. It stays null otherwise, and InitializeModels never
      /// uses it then, because the selection is Unknown.
      /// </summary>
      public MeasurementFileFormatChannelCalculation ChannelCalculation { get; }

      public IChannelNameService ChannelNameService
      {
         get => _channelNameService;
         private set
         {
            if (Equals(_channelNameService, value))
               return;

            _channelNameService = value;
            OnPropertyChanged();
         }
      }

      /// <summary>
      /// The getter creates a new RelayCommand on every read; the setters that raise
      /// PropertyChanged for this name make bindings fetch it again. The command parameter must be
      /// usable as a double.
      /// </summary>
      public ICommand SetFormFactorCommand => new RelayCommand<double>((factor) => SetFormFactor(factor));

      public CalculationType SelectedCalculationType
      {
         get => _selectedCalculationType;
         set
         {
            // Setting the type it already has raises nothing, so SetFormFactorCommand is not
            // re-announced.
            if (_selectedCalculationType == value)
               return;

            _selectedCalculationType = value;
            // Announces the command as well, so command bindings re-read it whenever the selected
            // type changes.
            OnPropertyChanged(nameof(SetFormFactorCommand));
            OnPropertyChanged();
         }
      }

      public HeightOfWaterChannelCalculationModel HeightOfWaterCalculationModel
      {
         get => _heightOfWaterCalculationModel;
         set
         {
            if (Equals(_heightOfWaterCalculationModel, value))
               return;

            _heightOfWaterCalculationModel = value;
            OnPropertyChanged();
         }
      }

      public DepthToWaterChannelCalculationModel DepthToWaterCalculationModel
      {
         get => _depthToWaterCalculationModel;
         set
         {
            if (Equals(_depthToWaterCalculationModel, value))
               return;

            _depthToWaterCalculationModel = value;
            OnPropertyChanged();
         }
      }

      public HeightOfWaterAboveSeaChannelCalculationModel HeightOfWaterAboveSeaCalculationModel
      {
         get => _heightOfWaterAboveSeaCalculationModel;
         set
         {
            if (Equals(_heightOfWaterAboveSeaCalculationModel, value))
               return;

            _heightOfWaterAboveSeaCalculationModel = value;
            OnPropertyChanged();
         }
      }

      public OffsetChannelCalculationModel OffsetCalculationModel
      {
         get => _offsetCalculationModel;
         set
         {
            if (Equals(_offsetCalculationModel, value))
               return;

            _offsetCalculationModel = value;
            OnPropertyChanged();
         }
      }

      public OverflowPoleniChannelCalculationModel OverflowPoleniCalculationModel
      {
         get => _overflowPoleniCalculationModel;
         set
         {
            if (Equals(_overflowPoleniCalculationModel, value))
               return;

            _overflowPoleniCalculationModel = value;
            // Overflow models also announce SetFormFactorCommand, since SetFormFactor writes into
            // whichever instance these properties hold when the command runs.
            OnPropertyChanged(nameof(SetFormFactorCommand));
            OnPropertyChanged();
         }
      }

      public OverflowThomsonChannelCalculationModel OverflowThomsonCalculationModel
      {
         get => _overflowThomsonCalculationModel;
         set
         {
            if (Equals(_overflowThomsonCalculationModel, value))
               return;

            _overflowThomsonCalculationModel = value;
            OnPropertyChanged(nameof(SetFormFactorCommand));
            OnPropertyChanged();
         }
      }

      public OverflowVenturiChannelCalculationModel OverflowVenturiCalculationModel
      {
         get => _overflowVenturiCalculationModel;
         set
         {
            if (Equals(_overflowVenturiCalculationModel, value))
               return;

            _overflowVenturiCalculationModel = value;
            OnPropertyChanged(nameof(SetFormFactorCommand));
            OnPropertyChanged();
         }
      }

      public ForceChannelCalculationModel ForceCalculationModel
      {
         get => _forceCalculationModel;
         set
         {
            if (Equals(_forceCalculationModel, value))
               return;

            _forceCalculationModel = value;
            OnPropertyChanged();
         }
      }

      /// <summary> Updates the header for the calculation. </summary>
      /// <param name="recordHeader"> Header for the calculation update. </param>
      public void UpdateHeader(MeasurementFileFormatHeader recordHeader)
      {
         // Refreshes only RecordHeader and the two channel lists; the calculation models keep the
         // channels and pressure channel they were built with. ChannelNameService must already be
         // set, which only the full constructors do.
         RecordHeader = recordHeader;
         var channelInfos = ChannelNameService.GetChannelsWithNames(recordHeader.UniqueSerialNumber, DeviceInfo.GetInfo(recordHeader.DeviceType).DeviceType);

         RecordChannelInfos = channelInfos.Where(x => recordHeader.MeasurementDefinitionsInBody.Any(y => y == (int)x.ChannelType)).ToList();
         RecordPressureChannelInfos = channelInfos.Where(x => recordHeader.MeasurementDefinitionsInBody.Any(y => (y == (int)x.ChannelType && x.UnitType == UnitType.Pressure))).ToList();
      }

      /// <summary>  Returns the current chosen calculation. </summary>
      /// <returns> Current chosen calculation. </returns>
      public MeasurementFileFormatChannelCalculation GetCurrentCalculation()
      {
         // Unknown means nothing has been chosen and yields null, which callers must handle. Every
         // other defined type returns the base calculation from its model, and an undefined value
         // throws.
         switch (SelectedCalculationType)
         {
            case CalculationType.Unknown:
               return null;
            case CalculationType.HeightOfWater:
               return HeightOfWaterCalculationModel.GetBase();

            case CalculationType.DepthToWater:
               return DepthToWaterCalculationModel.GetBase();

            case CalculationType.HeightOfWaterAboveSea:
               return HeightOfWaterAboveSeaCalculationModel.GetBase();

            case CalculationType.Offset:
               return OffsetCalculationModel.GetBase();

            case CalculationType.OverflowPoleni:
               return OverflowPoleniCalculationModel.GetBase();

            case CalculationType.OverflowThomson:
               return OverflowThomsonCalculationModel.GetBase();

            case CalculationType.OverflowVenturi:
               // OverflowVenturi is absent from CalculationTypes but can be selected by the
               // editing constructor, so it is still handled here.
               return OverflowVenturiCalculationModel.GetBase();

            case CalculationType.Force:
               return ForceCalculationModel.GetBase();


            default:
               throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary> Sets the formfactor for the selected calculation. </summary>
      /// <param name="factor"> Formfactor for the calculation. </param>
      private void SetFormFactor(double factor)
      {
         // Only the three overflow types take a form factor; for any other selection the factor is
         // ignored.
         switch (SelectedCalculationType)
         {
            case CalculationType.OverflowPoleni:
               // The model instance does not change, so its setter would raise nothing; raising
               // the change for the model property by hand makes bindings re-read its values.
               OverflowPoleniCalculationModel.FormFactor = factor;
               OnPropertyChanged(nameof(OverflowPoleniCalculationModel));
               break;
            case CalculationType.OverflowThomson:
               OverflowThomsonCalculationModel.FormFactor = factor;
               OnPropertyChanged(nameof(OverflowThomsonCalculationModel));
               break;
            case CalculationType.OverflowVenturi:
               OverflowVenturiCalculationModel.FormFactor = factor;
               OnPropertyChanged(nameof(OverflowVenturiCalculationModel));
               break;
         }
      }

      /// <summary> Initializes the calculation models. </summary>
      private void InitializeModels()
      {
         // Fetches the device channels again without the header filter, so each model receives
         // every channel the service returns for the device, not only RecordChannelInfos.
         var channels = ChannelNameService.GetChannelsWithNames(RecordHeader.UniqueSerialNumber, DeviceInfo.GetInfo(RecordHeader.DeviceType).DeviceType);

         // Every type first gets a default model, so each model property is non-null whichever
         // type is selected later.
         HeightOfWaterCalculationModel = new HeightOfWaterChannelCalculationModel(channels);
         DepthToWaterCalculationModel = new DepthToWaterChannelCalculationModel(channels);
         HeightOfWaterAboveSeaCalculationModel = new HeightOfWaterAboveSeaChannelCalculationModel(channels);
         OffsetCalculationModel = new OffsetChannelCalculationModel(channels);
         OverflowPoleniCalculationModel = new OverflowPoleniChannelCalculationModel(channels);
         OverflowThomsonCalculationModel = new OverflowThomsonChannelCalculationModel(channels);
         OverflowVenturiCalculationModel = new OverflowVenturiChannelCalculationModel(channels);
         ForceCalculationModel = new ForceChannelCalculationModel(channels);

         // The first recorded channel with pressure units becomes the default hydrostatic pressure
         // channel for every model except Offset; with no such channel, FirstOrDefault's default
         // value is assigned.
         var firstPressureChannel = RecordChannelInfos.FirstOrDefault(x => x.UnitType == UnitType.Pressure);
         HeightOfWaterCalculationModel.HydrostaticPressureChannel = firstPressureChannel;
         DepthToWaterCalculationModel.HydrostaticPressureChannel = firstPressureChannel;
         HeightOfWaterAboveSeaCalculationModel.HydrostaticPressureChannel = firstPressureChannel;
         OverflowPoleniCalculationModel.HydrostaticPressureChannel = firstPressureChannel;
         OverflowThomsonCalculationModel.HydrostaticPressureChannel = firstPressureChannel;
         OverflowVenturiCalculationModel.HydrostaticPressureChannel = firstPressureChannel;
         ForceCalculationModel.HydrostaticPressureChannel = firstPressureChannel;

         // With a stored calculation, the model of its type is replaced by one built from that
         // calculation and the channels. The replacement is created after the assignments above,
         // so it takes its settings from the calculation rather than from them.
         switch (SelectedCalculationType)
         {
            case CalculationType.Unknown:
               break;
            case CalculationType.HeightOfWater:
               HeightOfWaterCalculationModel = new HeightOfWaterChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.DepthToWater:
               DepthToWaterCalculationModel = new DepthToWaterChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.HeightOfWaterAboveSea:
               HeightOfWaterAboveSeaCalculationModel = new HeightOfWaterAboveSeaChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.Offset:
               OffsetCalculationModel = new OffsetChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.OverflowPoleni:
               OverflowPoleniCalculationModel = new OverflowPoleniChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.OverflowThomson:
               OverflowThomsonCalculationModel = new OverflowThomsonChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.OverflowVenturi:
               OverflowVenturiCalculationModel = new OverflowVenturiChannelCalculationModel(ChannelCalculation, channels);
               break;
            case CalculationType.Force:
               ForceCalculationModel = new ForceChannelCalculationModel(ChannelCalculation, channels);
               break;
            default:
               // Reached only for a CalculationTypeId outside the enum, which aborts construction
               // with ArgumentOutOfRangeException.
               throw new ArgumentOutOfRangeException();
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
