namespace ZenneBex.Classes
{
    /// <summary>
    /// Data that DataSenderPool queues for the match API: its JSON body, and whether it was sent.
    /// </summary>
    public interface IRPData
    {
        string json { get; }
        int sent { get; set; }
    }
}
