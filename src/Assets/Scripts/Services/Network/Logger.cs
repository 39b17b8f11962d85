/*
 * Forwards the network client's info, warning and error logging to Unity's console through one
 * shared instance.
 */
using MagickaServer.Client;
using UnityEngine;

public class Logger : ILog
{
	public static readonly Logger Instance = new Logger();

	private Logger()
	{
	}

	public void LogInfo(object message)
	{
		Debug.Log(message);
	}

	public void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	public void LogError(object message)
	{
		Debug.LogError(message);
	}
}
