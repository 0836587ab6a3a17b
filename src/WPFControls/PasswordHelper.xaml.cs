using System.Windows;
using System.Windows.Controls;

namespace MelroLor.WPFControls
{

    /// <summary>
    /// Lets a PasswordBox's Password be bound, since PasswordBox offers no bindable password
    /// property of its own.
    /// </summary>
    public static class PasswordHelper
    {

        // an attached property for the password box
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                typeof(string), typeof(PasswordHelper),
                new FrameworkPropertyMetadata(string.Empty,
                    OnPasswordPropertyChanged));

        // an attached property to set to true for letting the helper know it should
        // be "heeded". we need this flag because we'll be binding the Password
        // property always, but we don't always want to hook up the two-way binding

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached(
                "Attach", typeof(bool),
                typeof(PasswordHelper),
                new PropertyMetadata(false, Attach));

        // a flag indicating if we're currently updating, to prevent infinite loops
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool),
                typeof(PasswordHelper));

        // helper methods to work with properties

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // Unhooking during the write keeps the Password assignment below from raising
            // PasswordChanged and writing back into the property.
            passwordBox.PasswordChanged -= PasswordChanged;

            // Skipped while the change came from the box itself, which would otherwise reassign
            // the same text and move the caret.
            if (!GetIsUpdating(passwordBox))
            {
                // Assumes sender is a PasswordBox; on any other element the cast yields null and
                // this throws.
                passwordBox.Password = (string)e.NewValue;
            }

            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // check whether the dependency object is a passwordbox
            if (!(sender is PasswordBox passwordBox))
            {
                return;
            }

            // when we detect a successful attachment, detach and re-attach
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        /// <summary>
        /// Copies typed text into the attached property; the flag lets OnPasswordPropertyChanged
        /// know not to push it back.
        /// </summary>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetIsUpdating(passwordBox, true);
            // push the new password into the Password property
            SetPassword(passwordBox, passwordBox.Password);
            // Must be cleared afterwards, or later bound changes from the view model would never
            // reach the box.
            SetIsUpdating(passwordBox, false);
        }
    }
}
