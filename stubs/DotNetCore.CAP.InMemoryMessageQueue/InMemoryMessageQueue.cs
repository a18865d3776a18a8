// Stand-in for a CAP in-memory message queue transport (no CAP transport package is served by the
// registry here). CapOptions.UseInMemoryMessageQueue() registers, through CAP's options-extension
// mechanism, an ITransport and an IConsumerClientFactory that deliver each published message inside
// this process to every consumer group subscribed to its name: each group gets its own copy, which
// one of that group's consumer clients receives. Nothing is persisted; commit and reject do nothing.
using System.Collections.Concurrent;
using System.Threading.Channels;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;

namespace DotNetCore.CAP
{
    public static class InMemoryMessageQueueCapOptionsExtensions
    {
        public static CapOptions UseInMemoryMessageQueue(this CapOptions options)
        {
            options.RegisterExtension(new InMemoryMessageQueueOptionsExtension());
            return options;
        }
    }

    internal sealed class InMemoryMessageQueueOptionsExtension : ICapOptionsExtension
    {
        public void AddServices(IServiceCollection services)
        {
            // CAP's bootstrapper refuses to start unless this transport marker is registered.
            services.AddSingleton(new CapMessageQueueMakerService("InMemory"));
            services.AddSingleton<InMemoryBroker>();
            services.AddSingleton<ITransport>(sp => sp.GetRequiredService<InMemoryBroker>());
            services.AddSingleton<IConsumerClientFactory>(sp => sp.GetRequiredService<InMemoryBroker>());
        }
    }

    internal sealed class InMemoryBroker : ITransport, IConsumerClientFactory
    {
        // One queue per consumer group; the group's clients compete for its messages.
        private sealed class GroupQueue
        {
            public readonly ConcurrentDictionary<string, byte> Topics = new();
            public readonly Channel<TransportMessage> Messages = Channel.CreateUnbounded<TransportMessage>();
        }

        private readonly ConcurrentDictionary<string, GroupQueue> _groups = new();

        public BrokerAddress BrokerAddress { get; } = new("InMemory", "localhost");

        public Task<OperateResult> SendAsync(TransportMessage message)
        {
            var name = message.GetName();
            foreach (var (group, queue) in _groups)
            {
                if (!queue.Topics.ContainsKey(name)) continue;
                // CAP finds the subscriber by the group header, so each group's copy carries its own.
                var headers = new Dictionary<string, string>(message.Headers) { [Headers.Group] = group };
                queue.Messages.Writer.TryWrite(new TransportMessage(headers, message.Body));
            }
            return Task.FromResult(OperateResult.Success);
        }

        public Task<IConsumerClient> CreateAsync(string groupName, byte groupConcurrent) =>
            Task.FromResult<IConsumerClient>(new Client(this, _groups.GetOrAdd(groupName, _ => new GroupQueue())));

        private sealed class Client(InMemoryBroker broker, GroupQueue queue) : IConsumerClient
        {
            public BrokerAddress BrokerAddress => broker.BrokerAddress;
            public Func<TransportMessage, object, Task> OnMessageCallback { get; set; }
            public Action<LogMessageEventArgs> OnLogCallback { get; set; }

            public async Task<ICollection<string>> FetchTopicsAsync(IEnumerable<string> topicNames)
            {
                var topics = topicNames.ToList();
                await SubscribeAsync(topics);
                return topics;
            }

            public Task SubscribeAsync(IEnumerable<string> topics)
            {
                foreach (var topic in topics) queue.Topics.TryAdd(topic, 0);
                return Task.CompletedTask;
            }

            // CAP disposes the client as soon as this returns, so it runs until cancellation.
            public async Task ListeningAsync(TimeSpan timeout, CancellationToken cancellationToken)
            {
                try
                {
                    await foreach (var message in queue.Messages.Reader.ReadAllAsync(cancellationToken))
                        await OnMessageCallback(message, null);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
            }

            public Task CommitAsync(object sender) => Task.CompletedTask;
            public Task RejectAsync(object sender) => Task.CompletedTask;
            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }
    }
}
