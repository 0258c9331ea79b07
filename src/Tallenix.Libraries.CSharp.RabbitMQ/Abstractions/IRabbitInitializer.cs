/*
 * Declares exchanges and queues through their objects. The default InitializeAndBindWith declares
 * the queue before binding it, because a bind needs the queue to exist on the server.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitInitializer
	{
		IRabbitExchange Initialize(RabbitExchangeName exchange, bool allowDelay);

		IRabbitQueue Initialize(RabbitQueueName queue, RabbitQueueType type, bool isPassive = false);

		IRabbitQueue InitializeAndBindWith(RabbitQueueName queue, RabbitExchangeName exchange, RabbitQueueType type, bool isPassive = false)
		{
			IRabbitQueue result = Initialize(queue, type, isPassive);

			result.BindWith(exchange);

			return result;
		}
	}
}
