/*
 * Queues messages and feeds them one at a time to a single MessageGui, in the order they were
 * added. Each ShowMessage appends its message and shows it at once only when the window is idle.
 * Start hooks the window's closing-animation event to ShowNextMessage, so each close pulls the
 * next message.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageHandler : MonoBehaviour
{
	[SerializeField]
	MessageGui _messageWindow;
	
	List<Message> messages = new List<Message>();
	
	/// <summary>
	/// One queued request; linkMsg and linkUrl stay null for plain messages.
	/// </summary>
	struct Message
	{
		public string message;
		public string linkMsg;
		public string linkUrl;
		public MessageGui.OnDoneFunc onDone;
		
		public Message(string msg, MessageGui.OnDoneFunc done, string linkMsg = null, string linkUrl = null)
		{
			this.message = msg;
			this.onDone = done;
			this.linkMsg = linkMsg;
			this.linkUrl = linkUrl;
		}
	}
	
	void ShowNextMessage()
	{
		if (messages.Count == 0) return;
		
		Message m = messages[0];
		messages.RemoveAt(0);

        // A null or empty URL picks the plain overload, so a linkMsg without a URL shows no link.
        if (string.IsNullOrEmpty(m.linkUrl))
        {
            _messageWindow.ShowMessage(m.message, m.onDone);
        }
        else
        {
            _messageWindow.ShowMessage(m.message, m.linkMsg, m.linkUrl, m.onDone);
        }
	}
	
	public void ShowMessage(string msg, MessageGui.OnDoneFunc onDone = null)
	{
        Debug.Log("MessageHandler.ShowMessage " + msg);
		messages.Add(new Message(msg, onDone));
		// MessageGui.ShowMessage sets Active synchronously, so a second call in the same frame is
		// queued rather than replacing the first.
		if (!_messageWindow.Active) ShowNextMessage();
	}
	
	public void ShowMessage(string msg, string linkMsg, string linkUrl, MessageGui.OnDoneFunc onDone = null)
	{
        Debug.Log("MessageHandler.ShowMessage " + msg + " link: " + linkUrl);
		messages.Add(new Message(msg, onDone, linkMsg, linkUrl));
		if (!_messageWindow.Active) ShowNextMessage();
	}
	
	public void Start()
	{
		_messageWindow.OnAnimationDone = ShowNextMessage;
	}
}
