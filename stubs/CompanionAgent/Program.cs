// Stand-in for the companion agent (a server that commands devices, not in this code): serves
// the companion client's serenity/* routes over HTTP and its device pipe, each handed on to the
// project's own Bluetooth LE transport running on the WinRT stand-in card. Settings come from
// appsettings.json beside it: BaseUri (must match the client's) and ServePipe.
using Newtonsoft.Json;

var settings = JsonConvert.DeserializeObject<CompanionAgentSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
var logger = new DorlaDex.Common.Loggers.SeriLog.Logger();
logger.Configure(Path.Combine(Path.GetTempPath(), "companion-agent.log"));
var transport = new DorlaDex.Common.TransferService.BluetoothLE.TransferServiceImpl(logger, new DorlaDex.Common.TransferService.Core.Models.ServiceConfig());
using var agent = new CompanionAgent(transport, settings);
agent.Start();
Console.WriteLine($"Companion agent stand-in serving {settings.BaseUri}serenity/*{(settings.ServePipe ? " and the device pipe" : "")}; Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
