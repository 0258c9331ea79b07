/*
 * Opens a broker connection by trying the parsed endpoints in turn, rotating which one the client
 * sees first after each failure and collecting every exception.
 */
using System;
using System.Collections.Generic;
using RabbitMQ.Client;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations;

internal sealed class RabbitConnection
{
    internal static IConnection? TryGetConnection(ConnectionFactory factory, AmqpTcpEndpoint[] amqpEndpoints)
    {
        var resolver = new CustomEndpointResolver(amqpEndpoints);
        factory.EndpointResolverFactory = endpoints => resolver;

        IConnection? connection = null;
        var exceptions = new List<Exception>();
            
        // With endpoints A, B, C the first attempt sees A,B,C, then B,C,A after a failure, then
        // C,A,B; after the third failure the counter reaches 3, the loop ends and an
        // AggregateException of all three errors is thrown. An empty array skips the loop and
        // throws an empty AggregateException.
        while (resolver.HasTries)
        {
            try
            {
                connection = factory.CreateConnection(amqpEndpoints);
                break;
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }

            resolver.MoveNext();
        }

        if (connection is null)
            throw new AggregateException(exceptions);

        return connection;
    }
        
    private class CustomEndpointResolver : IEndpointResolver
    {
        private static int _triesCounter;
        private readonly Queue<AmqpTcpEndpoint> _queue;

        internal CustomEndpointResolver(AmqpTcpEndpoint[] endpoints)
        {
            _triesCounter = 0;
            _queue = new Queue<AmqpTcpEndpoint>(endpoints);
        }

        internal bool HasTries => _triesCounter < _queue.Count;

        public IEnumerable<AmqpTcpEndpoint> All()
            => _queue;

        internal void MoveNext()
        {
            _triesCounter++;
            var ep = _queue.Dequeue();
            _queue.Enqueue(ep);
        }
    }
}
