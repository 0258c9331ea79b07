// A caller of the library: publishes each message given on the command line, prints each as it is
// consumed, then the health check's status.
// dotnet run --project examples/QuickStart -- amqp://guest:guest@localhost:5672 apple pear
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: QuickStart <amqp://user:password@host:port[,host:port...]> <message> [message...]");
    return 2;
}

var services = new ServiceCollection().AddLogging();
services.AddTallenixRabbitMQ(new RabbitConnectionSettings { ConnectionString = args[0], RoutingKey = "quickstart" });
services.AddHealthChecks().AddTallenixRabbitMQHealthCheck(args[0]);
using var provider = services.BuildServiceProvider();

IRabbitInitializer initializer;
try
{
    initializer = provider.GetRequiredService<IRabbitInitializer>();
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

var exchangeName = new RabbitExchangeName("quickstart");
var exchange = initializer.Initialize(exchangeName, allowDelay: false);
var queue = initializer.InitializeAndBindWith(new RabbitQueueName("quickstart"), exchangeName, RabbitQueueType.Classic);

using var consumed = new CountdownEvent(args.Length - 1);
queue.Consume<Message>(message =>
{
    Console.WriteLine($"consumed: {message.Text}");
    consumed.Signal();
    return Task.FromResult(RabbitMessageProcessingResult.Processed);
});
foreach (var text in args.Skip(1))
    exchange.Publish(new Message(text));
consumed.Wait(TimeSpan.FromSeconds(10));

var report = await provider.GetRequiredService<HealthCheckService>().CheckHealthAsync();
Console.WriteLine($"health: {report.Status}");
return 0;

record Message(string Text);
