// Stand-in of the game's web server (XAppServer, GarreVik.XAppServer.RedeemAPI, XAdmin): answers POST {host}/redeem with gems for codes from its data file, each once; POST {host}/admin/purgedb forgets the used codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

static class Program
{
	// Arguments: [port (9004)] [codes file (codes.txt beside the program)]; used codes are kept in "<codes file>.used".
	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 9004;
		string codesFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "codes.txt");
		string usedFile = codesFile + ".used";
		var gems = new Dictionary<string, int>();
		foreach (string line in File.ReadAllLines(codesFile))
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 2 && !words[0].StartsWith("#")) gems[words[0]] = int.Parse(words[1]);
		}
		var used = new HashSet<string>(File.Exists(usedFile) ? File.ReadAllLines(usedFile) : new string[0]);
		var listener = new HttpListener();
		// Requests name the host as the game's setting does (localhost) or by address.
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Prefixes.Add("http://localhost:" + port + "/");
		listener.Start();
		Console.WriteLine("XAppServer listening on 127.0.0.1:" + port + ", codes from " + codesFile);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			HttpListenerRequest request = context.Request;
			string reply;
			if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/admin/purgedb"))
			{
				used.Clear();
				File.Delete(usedFile);
				reply = "{\"success\":true,\"data\":{}}";
			}
			else if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/redeem"))
				reply = Error(404, 404, "Not found", request.HttpMethod + " " + request.Url.AbsolutePath);
			else
			{
				string body = new StreamReader(request.InputStream).ReadToEnd();
				string code = null;
				foreach (string pair in body.Split('&'))
					if (pair.StartsWith("code=")) code = WebUtility.UrlDecode(pair.Substring(5));
				int amount;
				if (string.IsNullOrEmpty(code) || !gems.TryGetValue(code, out amount))
					reply = Error(1001, 404, "Redeem code not found", "");
				else if (used.Contains(code))
					reply = Error(1002, 409, "Redeem code already used", "");
				else
				{
					used.Add(code);
					File.AppendAllText(usedFile, code + "\n");
					reply = "{\"success\":true,\"data\":{\"id\":\"" + used.Count + "\",\"code\":\"" + code
						+ "\",\"itemKind\":\"gem\",\"item\":{\"amount\":" + amount + "}}}";
				}
			}
			Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + reply);
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	// A refusal as the client parses it (WSAPIError), with the empty data object that RedeemResult always reads;
	// sent with HTTP 200, since the game reads the body only then.
	static string Error(int id, int httpStatus, string message, string internalErrorMessage)
	{
		return "{\"success\":false,\"error\":{\"id\":" + id + ",\"httpStatus\":" + httpStatus + ",\"message\":\"" + message
			+ "\",\"internalErrorMessage\":\"" + internalErrorMessage + "\"},\"data\":{}}";
	}
}
