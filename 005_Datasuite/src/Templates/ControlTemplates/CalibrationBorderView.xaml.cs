/*
 * Defines a WPF user control that holds calibration values (offset, gain, zero) and a
 * manometer-zero flag as dependency properties, so a template or parent can bind to them. The CLR
 * properties only wrap GetValue and SetValue, so bindings, styles and XAML setters share one
 * stored value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Datasuite.Templates.ControlTemplates
{
    public class CalibrationBorderView : UserControl
    {
        public CalibrationBorderView()
        {
            // The template binds to this control through its TemplatedParent, so the control keeps
            // the DataContext it inherits and bindings set on it resolve against the parent's data.
        }

        public double Offset
        {
            get { return (double) GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public double Gain
        {
            get { return (double) GetValue(GainProperty); }
            set { SetValue(GainProperty, value); }
        }

        public double Zero
        {
            get { return (double) GetValue(ZeroProperty); }
            set { SetValue(ZeroProperty, value); }
        }

        public bool HasManometerZero
        {
            get { return (bool) GetValue(HasManometerZeroProperty); }
            set
            {
                // Bindings and XAML set the dependency property directly, so logic added to this
                // setter would not run for those changes.
                SetValue(HasManometerZeroProperty, value);
            }
        }

        /// <summary>
        /// Offset binds two-way by default and writes back to its source on every change rather
        /// than on focus loss; the true argument prohibits animating it.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(CalibrationBorderView),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Gain and Zero default to 0.0 and bind one-way unless a binding requests otherwise.
        /// </summary>
        public static readonly DependencyProperty GainProperty =
            DependencyProperty.Register("Gain", typeof(double), typeof(CalibrationBorderView),
                new UIPropertyMetadata((double)0.0));

        public static readonly DependencyProperty ZeroProperty =
            DependencyProperty.Register("Zero", typeof(double), typeof(CalibrationBorderView),
                new UIPropertyMetadata((double)0.0));

        public static readonly DependencyProperty HasManometerZeroProperty =
            DependencyProperty.Register("HasManometerZero", typeof(bool), typeof(CalibrationBorderView),
                new UIPropertyMetadata(false));
    }
}
