using System.Collections.Concurrent;
using System.Text;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Extensions.DependencyInjection;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Tallenix.Libraries.CSharp.RabbitMQ.Tools;
using Xunit;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Tests;

public class MessagingTests
{
    [Fact]
    public async Task Registered_library_declares_publishes_and_consumes()
    {
        using var provider = Broker.Provider();
        var (exchange, queue) = Declare(provider.GetRequiredService<IRabbitInitializer>(), "quorum", RabbitQueueType.Quorum);
        var received = new ConcurrentQueue<Fruit>();
        queue.Consume<Fruit>(fruit =>
        {
            received.Enqueue(fruit);
            return Task.FromResult(RabbitMessageProcessingResult.Processed);
        });

        exchange.Publish(new Fruit("apple", 3));
        exchange.Publish(new Fruit("pear", 5));
        await Broker.Until(() => received.Count == 2);

        Assert.Equal([new Fruit("apple", 3), new Fruit("pear", 5)], received);
    }

    [Fact]
    public async Task Consumers_ack_requeue_or_drop_by_the_handlers_result()
    {
        var reports = new ConcurrentQueue<(string Message, Exception Exception)>();
        using var provider = Broker.Provider(services => services.AddSingleton<IBugReporter>(new Reporter(reports)));
        var initializer = provider.GetRequiredService<IRabbitInitializer>();
        var deliveries = new ConcurrentQueue<string>();
        var failure = new InvalidOperationException("handler failed");

        var (results, resultsQueue) = Declare(initializer, "results");
        resultsQueue.Consume<Fruit>(2, fruit =>
        {
            deliveries.Enqueue(fruit.Name);
            return fruit.Name switch
            {
                "requeue" when deliveries.Count(name => name == "requeue") == 1 => Task.FromResult(RabbitMessageProcessingResult.NeedReQueue),
                "drop" => Task.FromResult(RabbitMessageProcessingResult.CantBeProcessed),
                "throw" => throw failure,
                _ => Task.FromResult(RabbitMessageProcessingResult.Processed)
            };
        });
#pragma warning disable CS0618 // the bool-returning form is obsolete, and still offered
        var (bools, boolsQueue) = Declare(initializer, "bools");
        boolsQueue.Consume<Fruit>(fruit =>
        {
            deliveries.Enqueue(fruit.Name);
            return Task.FromResult(deliveries.Count(name => name == "bool") > 1);
        });
#pragma warning restore CS0618
        var (scoped, scopedQueue) = Declare(initializer, "scoped");
        IRabbitMessagesConverter? scopedConverter = null;
        scopedQueue.Consume<Fruit>(provider.GetRequiredService<IServiceScopeFactory>(), (fruit, services) =>
        {
            scopedConverter = services.GetRequiredService<IRabbitMessagesConverter>();
            deliveries.Enqueue(fruit.Name);
            return Task.FromResult(RabbitMessageProcessingResult.Processed);
        });

        results.Publish(Encoding.UTF8.GetBytes("not json"));
        foreach (var name in new[] { "ack", "requeue", "drop", "throw" })
            results.Publish(new Fruit(name, 1));
        bools.Publish(new Fruit("bool", 1));
        scoped.Publish(new Fruit("scoped", 1));
        await Broker.Until(() => deliveries.Count == 8);
        await Task.Delay(500);
        provider.GetRequiredService<IRabbitContext>().Dispose();

        Assert.Equal(["ack", "bool", "bool", "drop", "requeue", "requeue", "scoped", "throw"], deliveries.Order());
        Assert.Equal(2, reports.Count);
        Assert.Contains(reports, report => report.Exception is Newtonsoft.Json.JsonException);
        Assert.Contains(reports, report => report.Exception == failure && report.Message.Contains(resultsQueue.Name));
        Assert.NotSame(provider.GetRequiredService<IRabbitMessagesConverter>(), scopedConverter);
        using var context = provider.GetRequiredService<IRabbitContextFactory>().Create(new RabbitConnectionSettings { ConnectionString = Broker.ConnectionString });
        using var model = context.GetConnection().CreateModel();
        Assert.All(new[] { resultsQueue, boolsQueue, scopedQueue }, queue => Assert.Equal(0u, model.MessageCount(queue.Name)));
    }

    [Fact]
    public async Task Channel_and_queue_service_publish_and_consume()
    {
        using var provider = Broker.Provider();
        var context = provider.GetRequiredService<IRabbitContext>();
        var initializer = provider.GetRequiredService<IRabbitInitializer>();
        Declare(initializer, "channel");
        Declare(initializer, "service");
        var received = new ConcurrentQueue<Fruit>();
        var channel = context.CreateChannel(new RabbitExchangeName(Broker.Name("channel")), new RabbitQueueName(Broker.Name("channel")));
        channel.Consume<Fruit>(fruit =>
        {
            received.Enqueue(fruit);
            return Task.FromResult(RabbitMessageProcessingResult.Processed);
        });
        var service = new FruitService(context);
        service.Receive(received);

        channel.Publish(new Fruit("plum", 2));
        service.Send(new Fruit("fig", 4));
        await Broker.Until(() => received.Count == 2);

        Assert.Equal([new Fruit("fig", 4), new Fruit("plum", 2)], received.OrderBy(fruit => fruit.Name));
    }

    [Fact]
    public void Published_messages_carry_delay_expiration_and_body()
    {
        using var provider = Broker.Provider();
        var (exchange, queue) = Declare(provider.GetRequiredService<IRabbitInitializer>(), "publish");

        exchange.Publish(new Fruit("kiwi", 1), delay: TimeSpan.FromSeconds(2), expiration: TimeSpan.FromMilliseconds(30_000.5));
        exchange.Publish(Encoding.UTF8.GetBytes("raw"));

        var model = exchange.GetModel();
        var typed = model.BasicGet(queue.Name, autoAck: true);
        Assert.Equal(2000L, typed.BasicProperties.Headers["x-delay"]);
        Assert.Equal("30000", typed.BasicProperties.Expiration);
        Assert.Equal(new Fruit("kiwi", 1), provider.GetRequiredService<IRabbitMessagesConverter>().Deserialize<Fruit>(typed.Body.ToArray()));
        var raw = model.BasicGet(queue.Name, autoAck: true);
        Assert.DoesNotContain("x-delay", raw.BasicProperties.Headers?.Keys ?? []);
        Assert.Equal("60000", raw.BasicProperties.Expiration);
        Assert.Equal("raw", Encoding.UTF8.GetString(raw.Body.Span));
    }

    [Fact]
    public void Combined_results_keep_both_flags()
    {
        var result = RabbitMessageProcessingResult.Processed + RabbitMessageProcessingResult.NeedReQueue;

        Assert.True(result.IsProcessed);
        Assert.True(result.IsNeedReQueue);
        Assert.False(result.IsCantBeProcessed);
    }

    private static (IRabbitExchange, IRabbitQueue) Declare(IRabbitInitializer initializer, string name, RabbitQueueType type = RabbitQueueType.Classic)
    {
        var exchangeName = new RabbitExchangeName(Broker.Name(name));
        var exchange = initializer.Initialize(exchangeName, allowDelay: false);
        return (exchange, initializer.InitializeAndBindWith(new RabbitQueueName(Broker.Name(name)), exchangeName, type));
    }

    private sealed class Reporter(ConcurrentQueue<(string, Exception)> reports) : IBugReporter
    {
        public void ProcessException(string tag, Exception exception, string message) => reports.Enqueue((message, exception));
    }

    private sealed class FruitService(IRabbitContext context) : BaseRabbitQueueService(context)
    {
        protected override RabbitExchangeName ExchangeName => new(Broker.Name("service"));
        protected override RabbitQueueName QueueName => new(Broker.Name("service"));

        public void Send(Fruit fruit) => Publish(fruit);

        public void Receive(ConcurrentQueue<Fruit> received) => Consume<Fruit>(fruit =>
        {
            received.Enqueue(fruit);
            return Task.FromResult(RabbitMessageProcessingResult.Processed);
        });
    }
}
