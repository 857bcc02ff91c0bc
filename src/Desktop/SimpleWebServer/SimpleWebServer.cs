/*
 * Serves a few fixed HTML pages on localhost through HttpListener, handling requests in an endless
 * loop. The port comes from a "-port:" argument and otherwise defaults to 7777. The raw URL picks
 * the page: "/" gives an empty page, "/newtabs" gives a link that opens about:blank in a named
 * target, and "/open?" gives a link whose onclick calls window.open with url, target and param
 * read from the query string. Any other path gets an empty body, and every response is closed
 * after handling.
 */
using System;
using System.Net;
using System.Text;

class SimpleWebServer
{
	static void Main()
	{
		int port = 7777;
		foreach(string arg in Environment.GetCommandLineArgs())
		{
			// A later "-port:" argument overrides an earlier one, and int.Parse throws on a
			// non-numeric value such as "-port:abc".
			if(arg.StartsWith("-port:")) port = int.Parse(arg.Substring("-port:".Length));
		}
		// Out-of-range values such as 0 or 70000 fall back to the default port.
		if(port <= 0 || 65535 < port) port = 7777;
		Console.WriteLine("SimpleWebServer port=" + port);

		string prefix = "http://localhost:" + port + "/";
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();

		while (true)
		{
			// GetContext blocks until a request arrives, so requests are handled strictly one
			// after another.
			HttpListenerContext context = listener.GetContext();
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;

			Console.WriteLine(request.RawUrl);

			if (request.RawUrl.Equals("/"))
			{
				string body = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">"
					+ "<HTML>"
					+ "<HEAD>"
					+ "<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">"
					+ "</HEAD>"
					+ "<BODY>"
					+ "</BODY>"
					+ "</HTML>"
					+ "";
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			else if (request.RawUrl.Equals("/newtabs"))
			{
				string body = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">"
					+ "<HTML>"
					+ "<HEAD>"
					+ "<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">"
					+ "</HEAD>"
					+ "<BODY abp=\"0\">"
						+ "<a href=\"about:blank\" target=\"_newtab\">newtab</a>"
					+ "</BODY>"
					+ "</HTML>"
					+ "";
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			else if (request.RawUrl.StartsWith("/open?"))
			{
				// For "/open?url=a%20b&target=t", tokens[1] is "url=a%20b&target=t", so url
				// becomes "a b" after unescaping and target stays "t"; text after a second '?' is
				// ignored.
				string[] tokens = request.RawUrl.Split('?');
				if (1 < tokens.Length)
				{
					string[] parts = tokens[1].Split('&');
					string url = "";
					string target = "";
					string param = "";
					foreach (string part in parts)
					{
						if (part.StartsWith("url=")) url = Uri.UnescapeDataString(part.Substring("url=".Length));
						else if (part.StartsWith("target=")) target = part.Substring("target=".Length);
						else if (part.StartsWith("param=")) param = Uri.UnescapeDataString(part.Substring("param=".Length));
					}

					{
						string body = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">"
							+ "<HTML>"
							+ "<HEAD>"
							+ "<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">"
							+ "</HEAD>"
							+ "<BODY abp=\"0\">"
								+ "<a href=\"#\" onclick=\"window.open('" + Uri.EscapeUriString(url) + "','" + target + "','" + param + "');return false;\">open</a>"
							+ "</BODY>"
							+ "</HTML>"
							+ "";
						byte[] bytes = Encoding.UTF8.GetBytes(body);
						response.OutputStream.Write(bytes, 0, bytes.Length);
					}
				}
			}

			// Closing here sends whatever was written, including an empty body for unknown paths.
			response.Close();
		}
	}
}
