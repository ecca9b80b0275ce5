/*
 * Dependency properties hold the criterion ID, the count and its range, which is 0 to 999 by
 * default. Any change of Value, Minimum or Maximum redraws the count and enables each button only
 * while a step in its direction stays in range. A click goes through ChangeValue, which applies
 * the step only inside the range and then raises the bubbling ValueChanged event. Values set from
 * code redraw the control but raise no event.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
    /// <summary>
    /// How many times a scoring criterion applies to an answer (a row of
    /// UcPointAdditionAndDeduction): minus and plus buttons keep Value between Minimum and
    /// Maximum and raise ValueChanged with this control as sender; ID is the criterion.
    /// </summary>
    public partial class UcCountNumber : UserControl
    {
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register(
            "ID", typeof(long), typeof(UcCountNumber), new PropertyMetadata(0L));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(UcCountNumber), new PropertyMetadata(0m, OnValueOrRangeChanged));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(decimal), typeof(UcCountNumber), new PropertyMetadata(0m, OnValueOrRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(decimal), typeof(UcCountNumber), new PropertyMetadata(999m, OnValueOrRangeChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UcCountNumber));

        /// <summary>ボタンで回数が変わった</summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public UcCountNumber()
        {
            InitializeComponent();
            ShowValue();
        }

        /// <summary>採点基準のID</summary>
        public long ID
        {
            get { return (long)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        /// <summary>回数</summary>
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnValueOrRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UcCountNumber)d).ShowValue();
        }

        private void ShowValue()
        {
            // Property callbacks that arrive before InitializeComponent has created the named
            // elements are skipped. The constructor draws the state once those elements exist.
            if (tbkValue == null)
            {
                return;
            }
            // The "0.##" format drops trailing zeros and rounds to two places: 2m shows 2, 1.50m
            // shows 1.5, and 0.125m shows 0.13.
            tbkValue.Text = Value.ToString("0.##");
            // When Value equals Minimum, the minus button is off. If code sets Value below
            // Minimum, for example -1 with Minimum 0, minus is off and plus stays on.
            btnMinus.IsEnabled = Value > Minimum;
            btnPlus.IsEnabled = Value < Maximum;
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            ChangeValue(-1m);
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            ChangeValue(1m);
        }

        private void ChangeValue(decimal step)
        {
            decimal newValue = Value + step;
            // Example: Value 999 with Maximum 999 and step +1 gives 1000, so nothing is stored and
            // no event is raised.
            if (newValue < Minimum || newValue > Maximum)
            {
                return;
            }
            // SetCurrentValue keeps the binding to the criterion's row.
            SetCurrentValue(ValueProperty, newValue);
            // The event is raised only after the new value is stored, so a handler that reads the
            // sender's Value sees the count after the step.
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        }
    }
}
