namespace Weldeza.Shared
{
    public enum CallToActionType
    {
        DidYouKnowYouCan
    }
}
