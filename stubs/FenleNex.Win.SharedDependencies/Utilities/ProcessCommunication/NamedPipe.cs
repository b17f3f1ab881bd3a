// Stand-in for the maker's shared library: a named-pipe server (System.IO.Pipes) that raises
// OnRequest for each message it receives, and Send, which hands one message to that server.
// Messages travel as JSON.
using System.IO.Pipes;
using System.Reflection;
using log4net;
using Newtonsoft.Json;

namespace FenleNex.Win.SharedDependencies.Utilities.ProcessCommunication;

public class NamedPipe<T>
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private const int ConnectTimeoutMs = 3000;
    private readonly string _pipeName;

    public event Action<T> OnRequest;

    public NamedPipe(string pipeName)
    {
        _pipeName = pipeName;
    }

    public void Start()
    {
        Task.Run(ListenAsync);
    }

    public static void Send(string pipeName, T message)
    {
        using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
        client.Connect(ConnectTimeoutMs);
        using var writer = new StreamWriter(client);
        writer.Write(JsonConvert.SerializeObject(message));
    }

    private async Task ListenAsync()
    {
        NamedPipeServerStream server = Open();
        while (server != null)
        {
            T message;
            NamedPipeServerStream next = null;
            try
            {
                using (server)
                {
                    await server.WaitForConnectionAsync();
                    // The next instance opens before this one closes, so that no message falls between.
                    next = Open();
                    using var reader = new StreamReader(server);
                    message = JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Unable to read a message on named pipe '{_pipeName}'. Error: {e.Message}");
                server = next ?? Open();
                continue;
            }

            server = next;
            OnRequest?.Invoke(message);
        }
    }

    private NamedPipeServerStream Open()
    {
        try
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.In, 2, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }
        catch (Exception e)
        {
            Logger.Error($"Unable to open named pipe '{_pipeName}'. Error: {e.Message}");
            return null;
        }
    }
}
