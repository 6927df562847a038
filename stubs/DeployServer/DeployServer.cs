// Stand-in for the deploy server (deploy.example), which cannot be had: it serves a folder of projects
// over plain HTTP on 127.0.0.1 only and computes every reply from the request and the folder. (A
// TcpListener, not HttpListener: Mono's HttpListener refuses "Host: deploy.example" on a 127.0.0.1
// prefix, and its wildcard prefix listens on every interface.) The installer
// reaches it unchanged through a proxy setting (http_proxy=http://127.0.0.1:<port>, or
// WebRequest.DefaultWebProxy in a test).
//
// Folder layout:
//   <folder>/<project>/                 one folder per project; its name is the project id
//   <folder>/<project>/name.txt         the display name (the project id when absent)
//   <folder>/<project>/<version>/       one folder per version; the highest is the latest
//   <folder>/<project>/<version>/install.xml   the project's install script (an <Install> document)
//   <folder>/<project>/<version>/<file> the payload files; a configuration C is the archive C.7z
//
// Requests (query values are URL-decoded):
//   any path with command=update&session=S   "project:Display Name:version" for the project named S
//                                             (or the only project); "#..." when there is none
//   /install-script?project=P[&version=V]    install.xml of P (latest version when V is absent)
//   /pre-download?projectName=P[&version=V][&config=C]   "OK", or "::..." when P, V or C is unknown
//   /download?projectName=P[&version=V]&config=C|file=F  the file's bytes; 304 when If-Modified-Since
//                                             is not older than the file; 404 when it is missing
//   "::..." for an unknown project or version of /install-script.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class DeployServer : IDisposable
{
	readonly string folder;
	readonly TcpListener listener;

	public int Port { get; private set; }

	// Port 0 picks a free port.
	public DeployServer(string folder, int port = 0)
	{
		this.folder = Path.GetFullPath(folder);
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public static void Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: mono DeployServer.exe <folder> <port>");
			Environment.Exit(2);
		}
		using (new DeployServer(args[0], int.Parse(args[1])))
		{
			Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + args[1] + "; stop with Ctrl+C.");
			Thread.Sleep(Timeout.Infinite);
		}
	}

	public void Dispose()
	{
		listener.Stop();
	}

	void Serve()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					Handle(stream);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
		}
	}

	// Reads the request line and headers (requests are GETs without a body) and writes one reply.
	void Handle(NetworkStream stream)
	{
		StreamReader reader = new StreamReader(stream, Encoding.ASCII);
		string[] requestLine = reader.ReadLine().Split(' ');
		var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
			headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();

		Uri url = new Uri(new Uri("http://deploy.example"), requestLine[1]);
		var query = new Dictionary<string, string>();
		foreach (string pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			query[Uri.UnescapeDataString(pair.Split('=')[0])] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));

		int status = 200;
		string lastModified = null;
		byte[] body = Reply(url.AbsolutePath, query, headers, ref status, ref lastModified);

		string head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 304 ? "Not Modified" : "Not Found") + "\r\n"
			+ "Content-Length: " + body.Length + "\r\n"
			+ (lastModified != null ? "Last-Modified: " + lastModified + "\r\n" : "")
			+ "Connection: close\r\n\r\n";
		byte[] headBytes = Encoding.ASCII.GetBytes(head);
		stream.Write(headBytes, 0, headBytes.Length);
		stream.Write(body, 0, body.Length);
	}

	byte[] Reply(string path, Dictionary<string, string> query, Dictionary<string, string> headers, ref int status, ref string lastModified)
	{
		if (Get(query, "command") == "update")
		{
			string[] projects = Directory.GetDirectories(folder).Select(Path.GetFileName).ToArray();
			string session = Get(query, "session");
			string project = projects.Contains(session) ? session : projects.Length == 1 ? projects[0] : null;
			string version = project == null ? null : LatestVersion(project);
			if (version == null)
				return Text("#No project for session " + session);
			string nameFile = Path.Combine(folder, project, "name.txt");
			return Text(project + ":" + (File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : project) + ":" + version);
		}

		string projectName = Get(query, path == "/install-script" ? "project" : "projectName");
		string versionFolder = VersionFolder(projectName, Get(query, "version"));
		string config = Get(query, "config");
		if (versionFolder == null && path != "/download")
			return Text("::Unknown project " + projectName + " version " + Get(query, "version"));

		switch (versionFolder == null ? null : path)
		{
			case "/install-script":
				return File.ReadAllBytes(Path.Combine(versionFolder, "install.xml"));
			case "/pre-download":
				return Text(config == null || File.Exists(Path.Combine(versionFolder, config + ".7z")) ? "OK" : "::Unknown configuration " + config);
			case "/download":
				string file = Path.Combine(versionFolder, config != null ? config + ".7z" : Get(query, "file") ?? "");
				if (!File.Exists(file))
					break;
				DateTime modified = File.GetLastWriteTimeUtc(file);
				modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
				lastModified = modified.ToString("R");
				string since = Get(headers, "If-Modified-Since");
				if (since != null && DateTime.Parse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) >= modified)
				{
					status = 304;
					return new byte[0];
				}
				return File.ReadAllBytes(file);
		}
		status = 404;
		return new byte[0];
	}

	static string Get(Dictionary<string, string> values, string key)
	{
		string value;
		return values.TryGetValue(key, out value) ? value : null;
	}

	static byte[] Text(string text)
	{
		return Encoding.UTF8.GetBytes(text);
	}

	string LatestVersion(string project)
	{
		string projectFolder = Path.Combine(folder, project);
		if (!Directory.Exists(projectFolder))
			return null;
		return Directory.GetDirectories(projectFolder).Select(Path.GetFileName)
			.OrderBy(name => { Version v; return Version.TryParse(name, out v) ? v : new Version(); })
			.LastOrDefault();
	}

	string VersionFolder(string project, string version)
	{
		if (string.IsNullOrEmpty(project))
			return null;
		version = version ?? LatestVersion(project);
		string versionFolder = version == null ? null : Path.Combine(folder, project, version);
		return versionFolder != null && Directory.Exists(versionFolder) ? versionFolder : null;
	}
}
