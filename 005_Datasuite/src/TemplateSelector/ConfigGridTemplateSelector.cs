/*
 * Picks the DataTemplate for a ProgramDeviceViewModel from its SelectedDeviceType, out of three
 * templates that are set from outside. Each selection attaches a one-shot PropertyChanged handler,
 * so that a later change of device type makes the hosting ContentPresenter run the selector again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MitaTix.Shared.Entities.Device;
using Datasuite.ViewModels;

namespace Datasuite.TemplateSelector
{
    public class ConfigGridTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BasicLoggerConfigurationTemplate { get; set; }
        public DataTemplate BasicRemoteTransmissionDeviceConfigurationTemplate { get; set; }
        public DataTemplate LoggerWithConductivityConfigurationTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            // The cast throws InvalidCastException for any non-null item that is not a
            // ProgramDeviceViewModel.
            var viewModel = (ProgramDeviceViewModel)item;
            IncludePropertyChangedLambda(container, viewModel);

            switch (viewModel.SelectedDeviceType)
            {
                case DeviceType.LeoRecord:
                    return BasicLoggerConfigurationTemplate;
                case DeviceType.LEO2:
                case DeviceType.DIOR:
                case DeviceType.DCX_22:
                case DeviceType.PR_46:
                case DeviceType.PAA_36XW:
                case DeviceType.PA_46:
                case DeviceType.PA_46X:
                    return BasicRemoteTransmissionDeviceConfigurationTemplate;
                case DeviceType.DCX_CTD:
                    return LoggerWithConductivityConfigurationTemplate;
                default:
                    // Device types that are not listed fall back to the basic logger template, the
                    // same one LeoRecord gets.
                    return BasicLoggerConfigurationTemplate;    
            }
        }

        private void IncludePropertyChangedLambda(DependencyObject container, ProgramDeviceViewModel viewModel)
        {
            // Declared as null first so that the lambda can refer to itself when it unsubscribes.
            PropertyChangedEventHandler lambda = null;

            lambda = (o, args) =>
            {

                if (args.PropertyName == nameof(viewModel.SelectedDeviceType))
                {
                    // Unsubscribing first keeps handlers from piling up, because the reselection
                    // below calls SelectTemplate again, and that call attaches a fresh handler.
                    viewModel.PropertyChanged -= lambda;
                    var presenter = (ContentPresenter)container;
                    // Clearing the selector and then reassigning it forces the presenter to
                    // reselect, since setting a dependency property to its current value raises no
                    // change.
                    presenter.ContentTemplateSelector = null;
                    presenter.ContentTemplateSelector = this;
                }
            };

            viewModel.PropertyChanged += lambda;
        }
    }
}
