// Starts one of the local stand-ins for the servers the program talks to, on 127.0.0.1 only:
//   feedback --port 5080 --api-key KEY
//   update --port 5081 --version 1.4.0 --notes "Text" --file path/to/Setup.exe
using System.Collections.Concurrent;
using Schleifchenturnier.Stubs;

string Option(string name, string fallback)
{
    int index = Array.IndexOf(args, "--" + name);
    return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
}

string url = $"http://127.0.0.1:{Option("port", "0")}";

WebApplication? app = args.FirstOrDefault() switch
{
    "feedback" => FeedbackStub.Create(url, Option("api-key", "YOUR_PAYLOAD_AIRLOCK_API_KEY"), new ConcurrentDictionary<string, string>()),
    "update" => UpdateStub.Create(url, Option("version", "9.9.9"), Option("notes", string.Empty), Option("file", string.Empty)),
    _ => null
};

if (app == null)
{
    Console.Error.WriteLine("Aufruf: feedback --port N --api-key KEY | update --port N --version V --notes TEXT --file PATH");
    return 2;
}

await app.RunAsync();
return 0;
