/*
 * Holds one broker connection, opened eagerly in the constructor from a parsed connection string,
 * and hands out exchanges, queues and exchange-queue channels built on it. Every exchange and
 * queue it creates is kept in a list so that disposal can tear them down before the connection
 * itself is closed. The optional logger and bug reporter come from the service provider at queue
 * creation.
 */
using System;
using System.Collections.Generic;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations;

internal sealed class RabbitContext : IRabbitContext, IDisposable
{
    private readonly RabbitConnectionSettings _settings;
    private readonly IRabbitMessagesConverter _converter;
    private readonly IServiceProvider _provider;
    private readonly IConnection _connection;
    private readonly List<IRabbitQueue> _queues;
    private readonly List<IRabbitExchange> _exchanges;
    /// <summary>
    /// Points at this instance so the explicit IRabbitContext members can call each other, as
    /// CreateChannel does.
    /// </summary>
    private readonly IRabbitContext self;

    private bool _isDisposed;

    public RabbitContext(RabbitConnectionSettings connectionSettings,
        IRabbitMessagesConverter converter,
        IServiceProvider provider)
    {
        _settings = connectionSettings;
        _converter = converter;
        _provider = provider;

        var credentials = RabbitCredentials.Parse(connectionSettings.ConnectionString);
            
        var factory = new ConnectionFactory
        {
            UserName = credentials.Username,
            Password = credentials.Password,
            ConsumerDispatchConcurrency = _settings.ConsumerConcurrency,
            DispatchConsumersAsync = true,
            AutomaticRecoveryEnabled = true,
            NetworkRecoveryInterval = _settings.RecoveryInterval,
            VirtualHost = _settings.VirtualHost
        };

        // TryGetConnection either returns a connection or throws, so the null-forgiving operator
        // holds; a failed connect makes the constructor throw.
        _connection = RabbitConnection.TryGetConnection(factory, credentials.AmqpTcpEndpoints)!;

        _queues = new List<IRabbitQueue>();
        _exchanges = new List<IRabbitExchange>();

        _isDisposed = false;
        self = this;
    }

    ~RabbitContext()
    {
        Dispose(disposing: false);
    }

    IRabbitQueue IRabbitContext.Create(RabbitQueueName name)
    {
        // GetService yields null when nothing is registered, so the queue may receive a null
        // logger or reporter.
        var logger = _provider.GetService<ILogger<RabbitQueue>>();
        var reporter = _provider.GetService<IBugReporter>();
        
        var queue = new RabbitQueue(name, _connection, _settings, _converter, logger, reporter);
        _queues.Add(queue);
        return queue;
    }

    IRabbitExchange IRabbitContext.Create(RabbitExchangeName name)
    {
        var exchange = new RabbitExchange(name, _connection, _settings, _converter);
        _exchanges.Add(exchange);
        return exchange;
    }

    IRabbitChannel IRabbitContext.CreateChannel(RabbitExchangeName exchangeName, RabbitQueueName queueName)
    {
        // Each call builds a new exchange and queue and records both, even for names already used,
        // so repeated calls grow the lists until disposal.
        var exchange = self.Create(exchangeName);
        var queue = self.Create(queueName);

        return new RabbitChannel(exchange, queue);
    }

    IConnection IRabbitContext.GetConnection()
    {
        return _connection;
    }

    void IDisposable.Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }


    /// <summary>
    /// Managed cleanup runs only from Dispose: queues first, then exchanges, then the connection is
    /// closed and disposed. From the finalizer it only sets the flag, and the flag makes a second
    /// Dispose a no-op.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        if (disposing)
        {
            if (_queues is not null)
                foreach (var queue in _queues)
                {
                    if (queue is null)
                        continue;

                    queue.Dispose();
                }

            if (_exchanges is not null)
                foreach (var exchange in _exchanges)
                {
                    if (exchange is null)
                        continue;

                    exchange.Dispose();
                }

            _connection.Close();
            _connection.Dispose();
        }

        _isDisposed = true;
    }
}
