/// <summary>
/// A very simple status that just deals with weak, immune and strong
/// defines without doing any other things. To signify a simple ice
/// status, for example
/// </summary>
public class SimpleStatus : Status
{
    public SimpleStatus(StatusInfo info)
        : base(info)
    {
    }

    [System.Serializable]
    public class StatusInfo : Status.Info
    {
    }
}
