/// <summary>
/// Plain record pairing a name with an integer value; it has no behavior of its own.
/// </summary>
public class LeaderboardEntry {
    public string name;
    public int value;
}
