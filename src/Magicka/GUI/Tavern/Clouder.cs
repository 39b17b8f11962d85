/// <summary>
/// Results of a request to the cloud.
/// </summary>
public static class Clouder
{
	public enum RequestResult
	{
		Success,
		Failure
	}
}
