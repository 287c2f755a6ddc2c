public sealed class ChatMessage
{
    #region Member Variables

    public string time, text;
    #endregion
}
