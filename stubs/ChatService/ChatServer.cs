// Stand-in for the OpenAI chat completions service, which no machine here reaches. It serves
// POST v1/chat/completions on 127.0.0.1 in the wire format that the OpenAI 1.11.0 library reads, plain
// or as a server-sent event stream, and replies by repeating the text of the last message sent,
// naming its sender where that message has a name. No model, no key check.
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ChatService
{
    public static class ChatServer
    {
        /// <summary>
        /// Starts the service on a free port and returns the URL format for OPENAI_API_URL_FORMAT.
        /// </summary>
        public static string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
            return $"http://127.0.0.1:{port}/{{0}}/{{1}}";
        }

        private static async Task Answer(HttpListenerContext context)
        {
            var response = context.Response;
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/v1/chat/completions")
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            var request = JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
            var last = request["messages"].Last;
            // The library sends content as a list of parts; a plain string is read as well.
            var content = last["content"];
            string text = content.Type == JTokenType.Array
                ? string.Concat(content.Select(part => (string)part["text"]))
                : (string)content;
            string reply = last["name"] is JToken name ? $"{name}: {text}" : text;

            if ((bool?)request["stream"] == true)
            {
                response.ContentType = "text/event-stream";
                // One chunk a word, with the whitespace after it, then the end of the choice.
                var chunks = Regex.Matches(reply, @"\S*\s*").Select(m => m.Value).Where(v => v != "")
                    .Select(piece => Choice("delta", new JObject { ["role"] = "assistant", ["content"] = piece }, null))
                    .Append(Choice("delta", new JObject(), "stop"));
                response.SendChunked = true;
                await Write(response, chunks.Select(chunk => $"data: {Completion("chat.completion.chunk", chunk).ToString(Newtonsoft.Json.Formatting.None)}\n\n")
                    .Append("data: [DONE]\n\n").ToArray());
            }
            else
            {
                response.ContentType = "application/json";
                var choice = Choice("message", new JObject { ["role"] = "assistant", ["content"] = reply }, "stop");
                await Write(response, Completion("chat.completion", choice).ToString());
            }
        }

        private static JObject Choice(string key, JObject message, string finishReason)
            => new() { ["index"] = 0, [key] = message, ["finish_reason"] = finishReason };

        private static JObject Completion(string kind, JObject choice)
            => new() { ["object"] = kind, ["model"] = "chat-service-stand-in", ["choices"] = new JArray(choice) };

        private static async Task Write(HttpListenerResponse response, params string[] parts)
        {
            foreach (var part in parts)
            {
                await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(part));
                await response.OutputStream.FlushAsync();
            }
            response.Close();
        }
    }
}
