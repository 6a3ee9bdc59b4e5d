//the type given to ScreenMessages.AddScreenMessage: 0 - default text colour, 1 - warning text colour
public static class MessageStatus
{
    /// <summary>
    /// Only the warning value is named; pass 0 for the default colour.
    /// </summary>
    public const int STATUS_ERROR = 1;
}
