/// <summary>
/// Holds one chat message's id, sender nickname, time and text, all as strings.
/// </summary>
public struct ChatMessageData
{
    public string id;
    public string fromnick;
    public string time;
    public string message;
}
