// Stand-in for the Rg.Plugins.Popup package (not served here): the stack of popups shown over the app.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Shows popups: the last pushed page is the one on top.
    /// </summary>
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        /// <summary>
        /// Shows the page on top: it joins the app (for resources and alerts) and is sent appearing.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            page.Parent = Application.Current;
            ((IPageController)page).SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the top page and sends it disappearing; nothing happens when none is shown.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                return Task.CompletedTask;

            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
