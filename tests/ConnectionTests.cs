using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using RabbitMQ.Client.Exceptions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Xunit;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Tests;

public class ConnectionTests
{
    // A virtual host of its own, which .ci/run creates on the broker.
    private const string VirtualHost = "backend_test";

    [Fact]
    public void Contexts_fail_over_refuse_bad_strings_and_close_with_their_provider()
    {
        var provider = Broker.Provider();
        var factory = provider.GetRequiredService<IRabbitContextFactory>();

        var failedOver = factory.Create(new RabbitConnectionSettings { ConnectionString = Broker.ClosedEndpointFirst });
        Assert.True(failedOver.GetConnection().IsOpen);
        var refused = Assert.Throws<ArgumentException>(() => factory.Create(new RabbitConnectionSettings { ConnectionString = "localhost:5672" }));
        Assert.Equal("connectionString", refused.ParamName);
        var context = provider.GetRequiredService<IRabbitContext>();
        Assert.Throws<OperationInterruptedException>(() => context.CreateQueue(Broker.Name("missing")).Initialize(RabbitQueueType.Classic, isPassive: true));

        provider.Dispose();

        Assert.False(context.GetConnection().IsOpen);
        Assert.False(failedOver.GetConnection().IsOpen);
    }

    [Fact]
    public void Named_context_keeps_its_virtual_host_and_delimiter()
    {
        using var provider = Broker.Provider(services => services.AddTallenixRabbitMQ("other", new RabbitConnectionSettings
        {
            ConnectionString = Broker.ConnectionString,
            RoutingKey = "fruit",
            Prefix = "tallenix",
            Delimiter = ".",
            VirtualHost = VirtualHost
        }));
        var factory = provider.GetRequiredService<IRabbitContextFactory>();
        var queue = factory.Create("other").CreateQueue(Broker.Name("named"));

        queue.Initialize(RabbitQueueType.Classic);

        Assert.Equal($"tallenix.{Broker.Name("named")}", queue.Name);
        using var model = factory.Create(new RabbitConnectionSettings { ConnectionString = Broker.ConnectionString, VirtualHost = VirtualHost })
            .GetConnection().CreateModel();
        model.QueueDeclarePassive(queue.Name);
    }

    [Fact]
    public async Task Health_check_status_follows_the_endpoints_that_answer()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddHealthChecks()
            .AddTallenixRabbitMQHealthCheck(Broker.ConnectionString, name: "all")
            .AddTallenixRabbitMQHealthCheck(Broker.ClosedEndpointFirst, name: "some")
            .AddTallenixRabbitMQHealthCheck("amqp://guest:guest@localhost:1", name: "none");
        using var provider = services.BuildServiceProvider();

        var report = await provider.GetRequiredService<HealthCheckService>().CheckHealthAsync();

        Assert.Equal(HealthStatus.Healthy, report.Entries["all"].Status);
        Assert.Equal(HealthStatus.Degraded, report.Entries["some"].Status);
        Assert.Equal(HealthStatus.Unhealthy, report.Entries["none"].Status);
        Assert.NotNull(report.Entries["none"].Exception);
    }
}
