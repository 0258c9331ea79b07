/*
 * Creates queue, exchange and channel objects from a shared connection. The string helpers wrap
 * plain names into the name structs and then call the struct-based Create overloads.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using RabbitMQ.Client;
using System;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitContext: IDisposable
	{
		IRabbitQueue Create(RabbitQueueName queue);
		IRabbitExchange Create(RabbitExchangeName exchange);

		IRabbitChannel CreateChannel(RabbitExchangeName exchange, RabbitQueueName queue);

        IConnection GetConnection();

		/// <summary>
		/// Default interface members are reachable only through an IRabbitContext reference. The
		/// extension methods below do the same wrapping, so callers holding the concrete type can
		/// pass strings too.
		/// </summary>
		public IRabbitQueue Create(string queueName)
		{
			RabbitQueueName queue = new RabbitQueueName(queueName);

			return Create(queue);
		}

        public IRabbitExchange CreateExchange(string exchangeName)
		{
			RabbitExchangeName exchange = new RabbitExchangeName(exchangeName);

			return Create(exchange);
		}
	}

	public static class IRabbitContext_Extensions
	{
        public static IRabbitQueue CreateQueue(this IRabbitContext context, string queueName)
        {
            RabbitQueueName queue = new RabbitQueueName(queueName);

            return context.Create(queue);
        }

        public static IRabbitExchange CreateExchange(this IRabbitContext context, string exchangeName)
        {
            RabbitExchangeName exchange = new RabbitExchangeName(exchangeName);

            return context.Create(exchange);
        }
    }
}
