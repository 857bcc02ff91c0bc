/*
 * Launches the built server as a separate dotnet process on a chosen port, polls it over HTTP
 * until it answers, then checks the response body and the first two lines it printed. The finally
 * block kills the process whether the request succeeds or fails.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using Xunit;

public class SimpleWebServerTests
{
	// Starts the built program on -port:portArg, requests path on port once it answers, and kills it.
	// Returns the body and the program's first two output lines.
	static (string Body, string Output) Serve(string portArg, int port, string path)
	{
		Process server = Process.Start(new ProcessStartInfo("dotnet", "SimpleWebServer.dll -port:" + portArg)
			{ RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory });
		try
		{
			using HttpClient client = new HttpClient();
			// GetStringAsync(...).Result wraps connection failures in AggregateException. While i
			// is below 200, the filter catches it and the loop sleeps 100 ms, so it retries for
			// roughly 20 seconds. After that the exception escapes to the caller.
			for (int i = 0; ; i++)
			{
				try
				{
					string body = client.GetStringAsync("http://localhost:" + port + path).Result;
					// ReadLine blocks until each line is written.
					return (body, server.StandardOutput.ReadLine() + "\n" + server.StandardOutput.ReadLine());
				}
				catch (AggregateException) when (i < 200) { Thread.Sleep(100); }
			}
		}
		finally { server.Kill(); }
	}

	[Fact]
	public void RootAnswersEmptyPageAndPrintsPortAndUrl()
	{
		var (body, output) = Serve("7101", 7101, "/");
		Assert.Contains("<BODY></BODY>", body);
		Assert.Equal("SimpleWebServer port=7101\n/", output);
	}

	[Fact]
	public void NewtabsAnswersBlankNewTabLink()
	{
		Assert.Contains("<a href=\"about:blank\" target=\"_newtab\">newtab</a>", Serve("7102", 7102, "/newtabs").Body);
	}

	[Fact]
	public void OpenDecodesUrlAndParam()
	{
		string body = Serve("7103", 7103, "/open?url=http%3A%2F%2Fexample.com%2Fa%20b&target=_blank&param=width%3D200").Body;
		// The colons and slashes arrive decoded, but the space is expected to stay as %20 in the
		// emitted link.
		Assert.Contains("onclick=\"window.open('http://example.com/a%20b','_blank','width=200');return false;\"", body);
	}

	[Fact]
	public void OtherPathAnswersEmpty()
	{
		Assert.Equal("", Serve("7104", 7104, "/other").Body);
	}

	[Fact]
	public void OutOfRangePortFallsBackTo7777()
	{
		// Port 70000 is above 65535, so the request goes to 7777, and the printed line must show
		// 7777.
		Assert.StartsWith("SimpleWebServer port=7777\n", Serve("70000", 7777, "/").Output);
	}
}
