using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Tallenix.Libraries.CSharp.RabbitMQ.Implementations;
using Tallenix.Libraries.CSharp.RabbitMQ.Implementations.HealthChecks;
using Cyvatra.Libraries.CSharp.Server.Health.Tools;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Microsoft.Extensions.DependencyInjection;

public static class Injections
{
    private const string Name = "RabbitMQ";

    public static IServiceCollection AddTallenixRabbitMQ([NotNull] this IServiceCollection services)
    {
        services.TryAddScoped<IRabbitInitializer, RabbitInitializer>();
        services.TryAddScoped<IRabbitMessagesConverter, RabbitMessagesConverter>();
        services.TryAddScoped<IRabbitContextFactory, RabbitContextFactory>();
        return services;
    }

    public static IServiceCollection AddTallenixRabbitMQ([NotNull] this IServiceCollection services, [NotNull] RabbitConnectionSettings settings)
        => services.AddTallenixRabbitMQ(RabbitContextFactory.DefaultName, settings);

    public static IServiceCollection AddTallenixRabbitMQ([NotNull] this IServiceCollection services, [NotNull] string name, [NotNull] RabbitConnectionSettings settings)
        => services.AddTallenixRabbitMQ(name, s =>
        {
            s.ConnectionString = settings.ConnectionString;
            s.VirtualHost = settings.VirtualHost;
            s.Prefix = settings.Prefix;
            s.Delimiter = settings.Delimiter;
            s.RoutingKey = settings.RoutingKey;
            s.ConsumerConcurrency = settings.ConsumerConcurrency;
            s.MessageExpiration = settings.MessageExpiration;
            s.RecoveryInterval = settings.RecoveryInterval;
        });

    public static IServiceCollection AddTallenixRabbitMQ([NotNull] this IServiceCollection services, [NotNull] Action<RabbitConnectionSettings> buildAction)
        => services.AddTallenixRabbitMQ(RabbitContextFactory.DefaultName, buildAction);

    public static IServiceCollection AddTallenixRabbitMQ([NotNull] this IServiceCollection services, [NotNull] string name, [NotNull] Action<RabbitConnectionSettings> buildAction)
    {
        services.Configure(name, buildAction);
            
        services.AddTallenixRabbitMQ();
        services.TryAddDefaultContext(name);

        return services;
    }

    private static void TryAddDefaultContext(this IServiceCollection services, string name)
    {
        if (RabbitContextFactory.DefaultName != name)
            return;
        
        services.TryAddScoped(provider =>
        {
            var factory = provider.GetRequiredService<IRabbitContextFactory>();
            return factory.Create(RabbitContextFactory.DefaultName);
        });
    }

    /// <summary>
    /// Add RabbitMQ Health checks.
    /// </summary>
    /// <param name="builder">The <see cref="IHealthChecksBuilder"/>.</param>
    /// <param name="connectionString">The RabbitMQ connection uri.</param>
    /// <param name="policy">Specify which RabbitMQ entities need to be checked.</param>
    /// <param name="name">The health check name. Optional. If <c>null</c> the type name 'RabbitMQ' will be used for the name.</param>
    /// <param name="failureStatus">
    /// The <see cref="HealthStatus"/> that should be reported when the health check fails. Optional. If <c>null</c> then
    /// the default status of <see cref="HealthStatus.Unhealthy"/> will be reported.
    /// </param>
    /// <param name="tags">A list of tags that can be used to filter health checks.</param>
    /// <param name="timeout">An optional System.TimeSpan representing the timeout of the check.</param>
    /// <returns>Return null if the factory fails to build a new instance of <see cref="IRabbitHealthCheck"/>.</returns>
    public static IHealthChecksBuilder AddTallenixRabbitMQHealthCheck([NotNull] this IHealthChecksBuilder builder,
        string connectionString,
        CyvatraHealthCheckPolicy policy = CyvatraHealthCheckPolicy.ConsumerAndExchange,
        string? name = null,
        HealthStatus? failureStatus = default,
        IEnumerable<string>? tags = default,
        TimeSpan? timeout = default)
    {
        var parameters = new RabbitHealthCheckParameters(connectionString, policy)
        {
            Timeout = timeout
        };

        return AddTallenixRabbitMQHealthCheck(builder, parameters, name, failureStatus, tags);
    }

    /// <summary>
    /// Add RabbitMQ Health checks.
    /// </summary>
    /// <param name="builder">The <see cref="IHealthChecksBuilder"/>.</param>
    /// <param name="connectionSettings">The <see cref="RabbitConnectionSettings"/> connection settings.</param>
    /// <param name="policy">Specify which RabbitMQ entities need to be checked.</param>
    /// <param name="name">The health check name. Optional. If <c>null</c> the type name 'RabbitMQ' will be used for the name.</param>
    /// <param name="failureStatus">
    /// The <see cref="HealthStatus"/> that should be reported when the health check fails. Optional. If <c>null</c> then
    /// the default status of <see cref="HealthStatus.Unhealthy"/> will be reported.
    /// </param>
    /// <param name="tags">A list of tags that can be used to filter health checks.</param>
    /// <param name="timeout">An optional System.TimeSpan representing the timeout of the check.</param>
    /// <returns>Return null if the factory fails to build a new instance of <see cref="IRabbitHealthCheck"/>.</returns>
    public static IHealthChecksBuilder AddTallenixRabbitMQHealthCheck([NotNull] this IHealthChecksBuilder builder,
        [NotNull] RabbitConnectionSettings connectionSettings,
        CyvatraHealthCheckPolicy policy = CyvatraHealthCheckPolicy.ConsumerAndExchange,
        string? name = null,
        HealthStatus? failureStatus = default,
        IEnumerable<string>? tags = default,
        TimeSpan? timeout = default)
    {
        var parameters = new RabbitHealthCheckParameters(connectionSettings.ConnectionString, policy)
        {
            Timeout = timeout
        };

        return AddTallenixRabbitMQHealthCheck(builder, parameters, name, failureStatus, tags);
    }
        
    /// <summary>
    /// Add RabbitMQ Health checks.
    /// </summary>
    /// <param name="builder">The <see cref="IHealthChecksBuilder"/>.</param>
    /// <param name="parameters">The <see cref="RabbitHealthCheckParameters"/> health check parameters.</param>
    /// <param name="name">The health check name. Optional. If <c>null</c> the type name 'RabbitMQ' will be used for the name.</param>
    /// <param name="failureStatus">
    /// The <see cref="HealthStatus"/> that should be reported when the health check fails. Optional. If <c>null</c> then
    /// the default status of <see cref="HealthStatus.Unhealthy"/> will be reported.
    /// </param>
    /// <param name="tags">A list of tags that can be used to filter health checks.</param>
    /// <returns>Return null if the factory fails to build a new instance of <see cref="IRabbitHealthCheck"/>.</returns>
    public static IHealthChecksBuilder AddTallenixRabbitMQHealthCheck(
        [NotNull] this IHealthChecksBuilder builder,
        [NotNull] RabbitHealthCheckParameters parameters,
        string? name = null,
        HealthStatus? failureStatus = default,
        IEnumerable<string>? tags = default)
    {
        if (string.IsNullOrWhiteSpace(parameters.ConnectionString))
            throw new ArgumentNullException(nameof(parameters.ConnectionString));
            
        builder.Services.AddScoped<IRabbitHealthCheckService, RabbitHealthCheckService>();
        builder.Services.AddScoped<IRabbitHealthCheckFactory, RabbitHealthCheckFactory>();
            
        builder.Add(new HealthCheckRegistration(
            name ?? Name,
            serviceProvider => BuildHealthCheck(serviceProvider, parameters),
            failureStatus,
            tags ?? Enumerable.Empty<string>(),
            parameters.Timeout));

        return builder;
    }

    private static IHealthCheck? BuildHealthCheck(IServiceProvider serviceProvider, RabbitHealthCheckParameters parameters)
    {
        var factory = serviceProvider.GetRequiredService<IRabbitHealthCheckFactory>();
        return factory.Get(parameters);
    }

}
