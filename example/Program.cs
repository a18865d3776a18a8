// The host's part: register the Frame with the activation code from the settings, then reset the
// database and start it. Without a valid activation code AddFrame logs the refusal and exits.
using Common.Frame.Extensions;
using Common.Frame.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;

// The settings are read beside the program, wherever it is started from.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });

// AddFrame logs through a provider of its own and may end the process right after. The console logger
// writes on a background thread, so it is flushed when the process exits, or the refusal can be lost.
builder.Logging.ClearProviders();
builder.Services.AddSingleton<ILoggerProvider>(services =>
{
    var console = ActivatorUtilities.CreateInstance<ConsoleLoggerProvider>(services);
    AppDomain.CurrentDomain.ProcessExit += (_, _) => console.Dispose();
    return console;
});

builder.Services.AddFrame(builder.Configuration, "Example", builder.Configuration["ActivationCode"], () => builder.Configuration.GetSection("Frame").Get<FrameOption>());

var host = builder.Build();
host.Services.UseFrameDatabase();
host.Services.UseFrame();
host.Run();
