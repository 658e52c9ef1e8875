// Stand-in for the PanCardView package (not served here): what CardsView.UserInteracted reports.
using PanCardView.Enums;

namespace PanCardView.EventArgs
{
    public class UserInteractedEventArgs : System.EventArgs
    {
        public UserInteractedEventArgs(UserInteractionStatus status)
        {
            Status = status;
        }

        public UserInteractionStatus Status { get; }
    }
}
