/*
 * Attached property IsNumeric: when set true on a TextBox, it hooks KeyDown to block every key
 * except digit keys, keypad digits, Delete, Backspace, Tab and the two period keys. Setting it
 * false unhooks the handlers again.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace DigiRakuCore
{
    public class TextBoxBehaviors
    {
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool),
            typeof(TextBoxBehaviors), new UIPropertyMetadata(false, IsNumericChanged));


        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetIsNumeric(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsNumericProperty);
        }
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static void SetIsNumeric(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNumericProperty, value);
        }
        private static void IsNumericChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Targets other than a TextBox are ignored. Handlers are removed before being added,
            // so setting true twice still subscribes only once.
            if (!(sender is TextBox tb)) { return; }

            tb.KeyDown -= OnKeyDown;
            tb.TextChanged -= OnTextChanged;
            if ((bool)e.NewValue)
            {
                //デリゲートにイベントハンドラを記述。
                tb.KeyDown += OnKeyDown;
                tb.TextChanged += OnTextChanged;
            }
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox)) { return; }
            
            //数字キー(34以上43以下)，テンキーの数字(74以上83以下)を受け入れる。
            if (
                (34 <= (int)e.Key && (int)e.Key <= 43) ||
                (74 <= (int)e.Key && (int)e.Key <= 83) ||
                (Key.Delete == e.Key) || (Key.Back == e.Key) || (Key.Tab == e.Key) ||
                (Key.Decimal == e.Key) || (Key.OemPeriod == e.Key)
                )
            {
                // Handled false lets the TextBox process the key as usual; Handled true in the
                // else branch stops the key from reaching it.
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
                return;
            }
        }


        private static void OnTextChanged(object sender,
            TextChangedEventArgs e)
        {
        }

    }
}
