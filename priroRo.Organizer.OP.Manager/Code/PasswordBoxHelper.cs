/*
 * Lets a PasswordBox's password take part in data binding through the attached BoundPassword
 * string. A change to the attached value copies it into the box, and each PasswordChanged event
 * copies the box's text back. The handler is hooked only inside the change callback, so write-back
 * starts after the value first changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Code
{
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// Shared by every box; true only while PasswordChanged writes back.
        /// </summary>
        private static bool _updating = false;

        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxHelper), new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = d as PasswordBox;
            // Unhooking before rehooking keeps one subscription per box however often the value
            // changes.
            if (passwordBox != null)
                passwordBox.PasswordChanged -= PasswordChanged;

            if (e.NewValue != null)
            {
                if (!_updating)
                    passwordBox.Password = e.NewValue.ToString();
            }
            else
            {
                passwordBox.Password = string.Empty;
            }

            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            _updating = true;
            SetBoundPassword(passwordBox, passwordBox.Password);
            _updating = false;
        }
    }
}
