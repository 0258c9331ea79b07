/*
 * Gives derived services one exchange-and-queue channel, built at construction from the names they
 * supply, and thin protected wrappers that publish to it and register consumers on it. The
 * obsolete overloads pass bool-returning handlers straight to the queue, while the current ones go
 * through the channel with a processing-result handler.
 */
using System;
using System.Threading.Tasks;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Tools;

public abstract class BaseRabbitQueueService
{
    private readonly IRabbitChannel _channel;
        
    protected abstract RabbitExchangeName ExchangeName { get; }
    protected abstract RabbitQueueName QueueName { get; }

    /// <summary>
    /// ExchangeName and QueueName are read here, before the derived constructor body runs, so
    /// overrides must return values that need no state set there.
    /// </summary>
    public BaseRabbitQueueService(IRabbitContext context)
    {
        _channel = context.CreateChannel(ExchangeName, QueueName);
    }

    protected IRabbitExchange Exchange => _channel.Exchange;
    protected IRabbitQueue Queue => _channel.Queue;

    protected void Publish<T>(T data, TimeSpan? delay = default, TimeSpan? expiration = default)
        => _channel.Publish(data, delay, expiration);

    [Obsolete("this method is obsolete and will be removed in a future version. Use override with RabbitMessageProcessingResult.")]
    protected void Consume<T>(int consumersQuantity, Func<T, Task<bool>> action)
        => _channel.Queue.Consume(consumersQuantity, action);

    [Obsolete("this method is obsolete and will be removed in a future version. Use override with RabbitMessageProcessingResult.")]
    protected void Consume<T>(Func<T, Task<bool>> action)
        => _channel.Queue.Consume(consumersQuantity: 1, action);

    protected void Consume<T>(int consumersQuantity, Func<T, Task<RabbitMessageProcessingResult>> action)
        => _channel.Consume(consumersQuantity, action);

    /// <summary>
    /// Defaults to a single consumer.
    /// </summary>
    protected void Consume<T>(Func<T, Task<RabbitMessageProcessingResult>> action)
        => _channel.Consume(consumersQuantity: 1, action);
}
