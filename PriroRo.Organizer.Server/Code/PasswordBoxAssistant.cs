/*
 * Attached properties that let a PasswordBox's Password, which is not a dependency property, take
 * part in data binding. Setting BindPassword to true subscribes to PasswordChanged, which copies
 * the typed text into BoundPassword, and a change to BoundPassword from the binding source writes
 * back into Password. The private UpdatingPassword flag marks the copy that comes from typing, so
 * the echo into BoundPassword's change handler leaves the box alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PriroRo.Organizer.Server.Code
{
    [Localizable(false)]
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Defaults to an empty string; its changes reach the PasswordBox only when BindPassword is
        /// true on the same element.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Per-box flag, true only while HandlePasswordChanged writes into BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            if (d == null || !GetBindPassword(d))
            {
                return;
            }

            // The handler is detached while Password is assigned, so the programmatic change does
            // not fire HandlePasswordChanged and write the same value back into BoundPassword.
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string)e.NewValue;

            // Skipped when the change came from typing, since the box already holds this value and
            // reassigning it is unnecessary.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            var passwordBox = dp as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

            // Unsubscribing on the old value and subscribing on the new one leaves one handler
            // while the property is true and none once it is false.
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(passwordBox, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(passwordBox, passwordBox.Password);
            // Clearing the flag afterwards lets later changes from the binding source reach the
            // box again.
            SetUpdatingPassword(passwordBox, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
