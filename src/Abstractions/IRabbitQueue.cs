/*
 * Extends the queue contract with typed Consume helpers that cast the deserialized object to T and
 * adapt the handler to the object-based signature. Every helper ends in one IRabbitQueue.Consume
 * call per consumer. The counted overloads repeat that call, so a count of zero or less registers
 * nothing, and a count of 3 registers three independent consumers on the same queue.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;
using System;
using System.Threading.Tasks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitQueue: IDisposable
	{
		string Name { get; }
		IConnection Connection { get; }

		void Initialize(RabbitQueueType type, bool isPassive = false);

		void Consume(Type type, Func<object, Task<RabbitMessageProcessingResult>> action);

		void BindWith(RabbitExchangeName exchange);
	}

	public static class IRabbitQueue_Extensions
	{
		[Obsolete("this method is obsolete and will be removed in a future version. Use override with RabbitMessageProcessingResult.")]
        public static void Consume<T>(this IRabbitQueue queue, int consumersQuantity, Func<T, Task<bool>> action)
        {
            for (int i = 0; i < consumersQuantity; i++)
            {
                Consume<T>(queue, action);
            }
        }
		/// <summary>
		/// Maps the boolean handler result: true becomes Processed and false becomes NeedReQueue. A
		/// false return therefore puts the message back on the queue rather than dropping it.
		/// </summary>
		[Obsolete("this method is obsolete and will be removed in a future version. Use override with RabbitMessageProcessingResult.")]
        public static void Consume<T>(this IRabbitQueue queue, Func<T, Task<bool>> action)
        {
            queue.Consume(typeof(T), async (object model) =>
            {
                T casted = (T)model;

                bool isProcessed = await action.Invoke(casted);

                if (isProcessed)
                {
                    return RabbitMessageProcessingResult.Processed;
                }
                else
                {
                    return RabbitMessageProcessingResult.NeedReQueue;
                }
            });
        }

		public static void Consume<T>(this IRabbitQueue queue, int consumersQuantity, Func<T, Task<RabbitMessageProcessingResult>> action)
		{
			for (int i = 0; i < consumersQuantity; i++)
			{
				Consume<T>(queue, action);
			}
		}
		/// <summary>
		/// Returns the handler's task without awaiting it, so the cast to T happens synchronously
		/// before the handler runs.
		/// </summary>
		public static void Consume<T>(this IRabbitQueue queue, Func<T, Task<RabbitMessageProcessingResult>> action)
		{
			queue.Consume(typeof(T), (object model) =>
			{
				T casted = (T)model;

				return action.Invoke(casted);
			});
		}

        public static void Consume<T>(this IRabbitQueue queue, int consumersQuantity, IServiceScopeFactory scopeFactory, Func<T, IServiceProvider, Task<RabbitMessageProcessingResult>> action)
		{
			for (int i = 0; i < consumersQuantity; i++)
			{
				Consume<T>(queue, scopeFactory, action);
			}
		}
		public static void Consume<T>(this IRabbitQueue queue, IServiceScopeFactory scopeFactory, Func<T, IServiceProvider, Task<RabbitMessageProcessingResult>> action)
		{
			queue.Consume(typeof(T), async (object model) =>
			{
				// Creates a fresh DI scope for each message and disposes it only after the
				// handler's task completes, so scoped services live exactly as long as the
				// processing of one message.
				using (IServiceScope scope = scopeFactory.CreateScope())
				{
					T casted = (T)model;

					return await action.Invoke(casted, scope.ServiceProvider);
				}
			});
		}
    }
}
