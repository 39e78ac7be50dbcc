namespace IXVEVO.Omen.Background.RathBg.Event
{
    /// <summary>
    /// The message sent to the UI's pipes: "True" pauses editing, "False" resumes it.
    /// </summary>
    public class PerseusRevMsg
    {
        public string SendParameter { get; set; }
    }
}
