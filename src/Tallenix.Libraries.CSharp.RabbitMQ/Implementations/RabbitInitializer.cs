/*
 * Initializes each object by asking the context for it and then declaring it on the server, and
 * returns the object for further use.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations
{
	internal sealed class RabbitInitializer : IRabbitInitializer
	{
		private readonly IRabbitContext _context;
		/// <summary>
		/// Typed as the interface because explicitly implemented members can only be called through
		/// an interface reference. InitializeAndBindWith uses it to reach Initialize.
		/// </summary>
		private readonly IRabbitInitializer self;

		public RabbitInitializer(IRabbitContext context)
		{
			_context = context;
			self = this;
		}

		IRabbitExchange IRabbitInitializer.Initialize(RabbitExchangeName exchange, bool allowDelay)
		{
			IRabbitExchange result = _context.Create(exchange);

			result.Initialize(allowDelay);

			return result;
		}

		IRabbitQueue IRabbitInitializer.Initialize(RabbitQueueName queue, RabbitQueueType type, bool isPassive)
		{
			IRabbitQueue result = _context.Create(queue);

			result.Initialize(type, isPassive);

			return result;
		}

		IRabbitQueue IRabbitInitializer.InitializeAndBindWith(RabbitQueueName queue, RabbitExchangeName exchange, RabbitQueueType type, bool isPassive)
		{
			IRabbitQueue result = self.Initialize(queue, type, isPassive);

			result.BindWith(exchange);

			return result;
		}
	}
}
