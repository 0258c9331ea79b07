using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitInitializer
	{
		IRabbitExchange Initialize(RabbitExchangeName exchange, bool allowDelay);

		IRabbitQueue Initialize(RabbitQueueName queue, RabbitQueueType type, bool isPassive = false);

		IRabbitQueue InitializeAndBindWith(RabbitQueueName queue, RabbitExchangeName exchange, RabbitQueueType type, bool isPassive = false)
		{
			IRabbitQueue _queue = Initialize(queue, type, isPassive);

			_queue.BindWith(exchange);

			return _queue;
		}
	}
}
