using Microsoft.Extensions.DependencyInjection;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Tests;

public record Fruit(string Name, int Weight);

// The broker the tests talk to, and the library registered as a caller registers it.
internal static class Broker
{
    // RABBITMQ_CONNECTION_STRING points the tests at another broker.
    public static readonly string ConnectionString =
        Environment.GetEnvironmentVariable("RABBITMQ_CONNECTION_STRING") ?? "amqp://guest:guest@localhost:5672";

    // The same broker behind an endpoint that refuses connections: a closed port on localhost.
    public static readonly string ClosedEndpointFirst = ConnectionString.Replace("@", "@localhost:1,");

    private static readonly string Run = Guid.NewGuid().ToString("N")[..8];

    public static string Name(string name) => $"backend-test-{name}-{Run}";

    public static ServiceProvider Provider(Action<IServiceCollection>? register = null)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddTallenixRabbitMQ(new RabbitConnectionSettings
        {
            ConnectionString = ConnectionString,
            RoutingKey = "fruit",
            MessageExpiration = TimeSpan.FromMinutes(1)
        });
        register?.Invoke(services);
        return services.BuildServiceProvider();
    }

    public static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition() && waited < 10_000; waited += 50)
            await Task.Delay(50);
    }
}
