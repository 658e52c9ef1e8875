using System.Linq;
using Xamarin.Forms;

namespace LandeVel.Behaviors
{
    /// <summary>
    /// Shows the digits typed as a phone number with area code that fits in 14 characters:
    /// "(11)3456-7890" or, with a ninth digit, "(11)93456-7890".
    /// </summary>
    public class PhoneNumberMaskBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue == null)
                return;

            var masked = Mask(new string(e.NewTextValue.Where(char.IsDigit).Take(11).ToArray()));
            if (masked != e.NewTextValue)
                ((Entry)sender).Text = masked;
        }

        private static string Mask(string digits)
        {
            if (digits.Length == 0)
                return "";
            if (digits.Length <= 2)
                return "(" + digits;
            if (digits.Length <= 6)
                return "(" + digits.Substring(0, 2) + ")" + digits.Substring(2);

            // The last four digits follow the dash once the number has more than six.
            var local = digits.Substring(2);
            var split = local.Length > 8 ? 5 : 4;
            return "(" + digits.Substring(0, 2) + ")" + local.Substring(0, split) + "-" + local.Substring(split);
        }
    }
}
