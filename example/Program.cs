// The host's part: register the Frame with the activation code from the settings, then reset the
// database and start it. Without a valid activation code AddFrame logs the refusal and exits.
using Common.Frame.Extensions;
using Common.Frame.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

// The settings are read beside the program, wherever it is started from.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });

builder.Services.AddFrame(builder.Configuration, "Example", builder.Configuration["ActivationCode"], () => builder.Configuration.GetSection("Frame").Get<FrameOption>());

var host = builder.Build();
host.Services.UseFrameDatabase();
host.Services.UseFrame();
host.Run();
