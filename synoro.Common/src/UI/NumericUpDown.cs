/*
 * Whole-number entry whose Value dependency property holds all the state: the up and down buttons
 * and the text box's focus loss all write Value, CoerceValue clamps each write into
 * Minimum..Maximum, and OnValueChanged copies a real change into the text and raises the bubbling
 * ValueChanged event. Since the text is rewritten only on a real change, paths that could leave it
 * stale rewrite it themselves. Minimum and Maximum are plain properties, so changing them does not
 * re-clamp Value until its next write.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Synoro.Products.Common.UI
{
    /// <summary>
    /// Whole-number input: a text box with up and down buttons, kept within Minimum and Maximum.
    /// Value is bindable; ValueChanged carries the old and new value.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        private readonly TextBox mText = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<object>), typeof(NumericUpDown));

        public NumericUpDown()
        {
            // RepeatButton raises Click repeatedly while held, each click stepping Value by one;
            // at a bound the clamped value equals the old one (Maximum 10, Value 10: 11 is clamped
            // to 10), so no ValueChanged is raised.
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7, Width = 18 };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7, Width = 18 };
            up.Click += (s, e) => Value++;
            down.Click += (s, e) => Value--;
            mText.LostFocus += (s, e) => ReadText();

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(mText);
            Content = panel;
            // The default 0 never passes through OnValueChanged, so the text is filled here once.
            mText.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum { get; set; } = 0;

        public int Maximum { get; set; } = int.MaxValue;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Text that is no whole number puts the current value back.
        /// </summary>
        private void ReadText()
        {
            int value;
            if (int.TryParse(mText.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
            {
                Value = value;
            }
            // Written even after a successful parse: if clamping leaves Value unchanged (text
            // "50", Maximum 10, Value 10), OnValueChanged does not run and the box would keep
            // showing "50".
            mText.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            // Maximum is applied first, then Minimum: 15 with 0..10 gives 10, -3 gives 0; when
            // Minimum exceeds Maximum, Minimum wins.
            return Math.Max(control.Minimum, Math.Min(control.Maximum, (int)value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            control.mText.Text = ((int)e.NewValue).ToString(CultureInfo.CurrentCulture);
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
