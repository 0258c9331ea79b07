/*
 * Pairs one exchange with one queue, both supplied by the caller, and exposes them only through
 * the explicit IRabbitChannel properties; it holds no other state.
 */
using System.Collections.Generic;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations;

internal class RabbitChannel : IRabbitChannel
{
    private readonly IRabbitExchange _exchange;
    private readonly IRabbitQueue _queue;

    public RabbitChannel(IRabbitExchange exchange, IRabbitQueue queue)
    {
        _exchange = exchange;
        _queue = queue;
    }

    IRabbitExchange IRabbitChannel.Exchange => _exchange;
    IRabbitQueue IRabbitChannel.Queue => _queue;
}
