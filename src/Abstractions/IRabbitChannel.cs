/*
 * Gives one exchange and one queue a single handle. Publish forwards to the exchange, and the
 * Consume overloads register handlers on the queue; the overload without a count registers exactly
 * one consumer.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using System;
using System.Threading.Tasks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitChannel
	{
		IRabbitExchange Exchange { get; }
		IRabbitQueue Queue { get; }

		public void Publish<T>(T data, TimeSpan? delay = null, TimeSpan? expiration = null)
		{
			Exchange.Publish(data, delay, expiration);
		}

		public void Consume<T>(int consumersQuantity, Func<T, Task<RabbitMessageProcessingResult>> action)
		{
			Queue.Consume<T>(consumersQuantity, async (T data) =>
			{
				return await action.Invoke(data);
			});
		}
		public void Consume<T>(Func<T, Task<RabbitMessageProcessingResult>> action)
		{
			Consume(1, action);
		}
	}
}
