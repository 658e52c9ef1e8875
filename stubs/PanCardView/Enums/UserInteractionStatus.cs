// Stand-in for the PanCardView package (not served here): the stages of a user's swipe.
namespace PanCardView.Enums
{
    public enum UserInteractionStatus
    {
        Started,
        Ended
    }
}
