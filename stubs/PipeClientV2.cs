// Replacement for the framework's named-pipe client: connects to the pipe on this machine, writes
// the message as one line of JSON and closes. It only sends; the reply handler and the flag are
// taken as the framework's constructor takes them, and Entry passes neither.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading.Tasks;
using IXVEVO.Omen.Core.Common.Extensions;

namespace IXVEVO.Omen.Core.Common.PipeUtility
{
    public class PipeClientV2
    {
        private const int ConnectTimeout = 1000;
        private readonly string _pipeName;

        public PipeClientV2(string pipeName, Action<string> replyHandler, bool flag)
        {
            _pipeName = pipeName;
        }

        public async Task SendMsgAsync(object message)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
                await client.ConnectAsync(ConnectTimeout);
                using var writer = new StreamWriter(client);
                await writer.WriteLineAsync(JsonSerializer.Serialize(message, message.GetType()));
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                this.LogError($"pipe {_pipeName}: {e.Message}");
            }
        }
    }
}
