/*
 * Publishes to one named exchange over its own channel model, created from the connection at
 * construction and closed on Dispose. Initialize declares the exchange, and each publish
 * serializes data with the converter, stamps a new message id, an optional expiration and an
 * optional delay header, and sends with the routing key taken once from settings.
 */
using System;
using System.Collections.Generic;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using RabbitMQ.Client;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations;

internal sealed class RabbitExchange : IRabbitExchange
{
    private readonly RabbitConnectionSettings _connectionSettings;
    private readonly IRabbitMessagesConverter _converter;
    private readonly IModel _model;

    private readonly string _exchangeName;
    private readonly string? _routingKey;

    private bool _isDisposed;

    public RabbitExchange(RabbitExchangeName exchange, IConnection connection,
        RabbitConnectionSettings connectionSettings, IRabbitMessagesConverter converter)
    {
        _connectionSettings = connectionSettings;
        _converter = converter;
        _model = connection.CreateModel();
        _exchangeName = exchange.Value;
        _routingKey = _connectionSettings.RoutingKey;
    }

    ~RabbitExchange()
    {
        Dispose(disposing: false);
    }

    void IRabbitExchange.Initialize(bool allowDelay)
    {
        var arguments = new Dictionary<string, object?>();
        var exchangeType = "direct";

        // When delay is allowed the exchange is declared as x-delayed-message and the real routing
        // type, direct, moves into the x-delayed-type argument.
        if (allowDelay)
        {
            arguments.Add("x-delayed-type", exchangeType);
            exchangeType = "x-delayed-message";
        }

        _model.ExchangeDeclare(
            exchange: _exchangeName,
            type: exchangeType,
            durable: true,
            autoDelete: false,
            arguments: arguments!);
    }

    void IRabbitExchange.Publish<T>(T data, TimeSpan? delay, TimeSpan? expiration)
    {
        var bytes = _converter.Serialize(data);
        Publish(bytes, delay, expiration);
    }

    void IRabbitExchange.Publish(byte[] data, TimeSpan? delay, TimeSpan? expiration)
    {
        Publish(data, delay, expiration);
    }

    IModel IRabbitExchange.GetModel()
    {
        return _model;
    }

    void IDisposable.Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Calls after the first do nothing; the model is closed only on the explicit Dispose path.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        if (disposing)
        {
            _model?.Close();
            _model?.Dispose();
        }

        _isDisposed = true;
    }

    private void Publish(byte[] bytes, TimeSpan? delay, TimeSpan? expiration)
    {
        var properties = PrepareProperties(delay, expiration);

        _model.BasicPublish(_exchangeName, _routingKey, properties, bytes);
    }

    private IBasicProperties PrepareProperties(TimeSpan? delay, TimeSpan? expiration)
    {
        var properties = _model.CreateBasicProperties();
        properties.MessageId = $"{Guid.NewGuid()}";

        // An explicit expiration wins; otherwise the settings default applies, and if both are
        // null no Expiration property is set. Expiration is sent as whole milliseconds, so 1.5
        // seconds becomes "1500" and fractions of a millisecond are dropped.
        expiration ??= _connectionSettings.MessageExpiration;
        if (expiration.HasValue)
            properties.Expiration = $"{(long)expiration.Value.TotalMilliseconds}";

        properties.Headers = PrepareHeaders(delay);

        return properties;
    }
    
    private static Dictionary<string, object?> PrepareHeaders(TimeSpan? delay)
    {
        var output = new Dictionary<string, object?>();

        if (delay.HasValue)
        {
            // A 2-minute delay becomes the header value 120000; with no delay the headers
            // dictionary is empty.
            output.Add("x-delay", (long)delay.Value.TotalMilliseconds);
        }

        return output;
    }
}
