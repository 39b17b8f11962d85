// Stand-in plumbing for the web servers the game talks to over HTTP (the store's, Facebook's, Steam community's):
// a real HTTP listener on 127.0.0.1 at a free port, answering one request at a time on its own thread.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebServers
{
	public abstract class LocalWebServer
	{
		readonly HttpListener listener = new HttpListener();

		/// The server's base address, e.g. http://127.0.0.1:41234 (the game appends its paths).
		public string Url { get; private set; }

		/// Starts listening at a free port of this machine.
		public void Start()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true, Name = GetType().Name }.Start();
		}

		/// The answer's body for the request (its path, query and body); null: not found (404).
		protected abstract string Answer(HttpListenerRequest request, string body);

		protected abstract string ContentType { get; }

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				string answer;
				try
				{
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						answer = Answer(context.Request, reader.ReadToEnd());
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					answer = e.Message;
				}
				if (answer == null)
				{
					context.Response.StatusCode = 404;
					answer = "Not found: " + context.Request.Url.AbsolutePath;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = ContentType;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}
	}
}
