/*
 * Declares, binds and consumes one named queue over a shared connection. Each Consume call opens
 * its own channel and consumer and deserializes every delivery to the requested type. It then runs
 * the handler and acknowledges or rejects the message according to the returned result. The
 * channels are reached through the consumer list and closed on Dispose, while the connection
 * itself is left open.
 */
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Cyvatra.Libraries.CSharp.Extensions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations
{
	internal sealed class RabbitQueue : IRabbitQueue
	{
		private static readonly string _tag = typeof(RabbitQueue).GetTag();

		private readonly IRabbitMessagesConverter _converter;
		private readonly IConnection _connection;
		private readonly string _queueName;
		private readonly string _routingKey;

		private readonly List<IBasicConsumer> _consumers;

		private readonly ILogger<RabbitQueue> _logger;
		private readonly IBugReporter _reporter;

		private bool _isDisposed;

		private RabbitQueue()
		{
			_consumers = new List<IBasicConsumer>();
		}

		internal RabbitQueue(
			RabbitQueueName queue,
			IConnection connection,
			RabbitConnectionSettings connectionSettings,
			IRabbitMessagesConverter converter,
			ILogger<RabbitQueue> logger,
			IBugReporter reporter): this()
		{
			_queueName = CreateQueueName(queue, connectionSettings);

			_connection = connection;
			_routingKey = connectionSettings.RoutingKey;

			_converter = converter;

			_logger = logger;
			_reporter = reporter;
		}

		/// <summary>
		/// Only marks the object as disposed; consumer channels are closed only by the explicit
		/// Dispose.
		/// </summary>
		~RabbitQueue()
		{
			Dispose(false);
		}

		string IRabbitQueue.Name => _queueName;
		IConnection IRabbitQueue.Connection => _connection;

		void IRabbitQueue.Initialize(RabbitQueueType type, bool isPassive)
		{
			using (IModel channel = _connection.CreateModel())
			{
				if (isPassive)
				{
					// Only checks that the queue exists; the client throws if it does not, and
					// nothing is created.
					channel.QueueDeclarePassive(_queueName);
				}
				else
				{
                    Dictionary<string, object>? arguments = PrepareQueueArguments(type);

                    // The queue is durable, not exclusive and not auto-deleted.
                    channel.QueueDeclare(_queueName, true, false, false, arguments);
				}
			}
		}

		void IRabbitQueue.Consume(Type type, Func<object, Task<RabbitMessageProcessingResult>> action)
		{
			// Not disposed here, because the channel must stay open for the consumer's lifetime.
			// It is closed in Dispose through consumer.Model.
			IModel channel = _connection.CreateModel();

			AsyncEventingBasicConsumer consumer = new AsyncEventingBasicConsumer(channel);

			consumer.Received += async (_, message) =>
			{
                // Starts as CantBeProcessed, so a failed deserialization or a throwing handler
                // ends in a rejection without requeue.
                RabbitMessageProcessingResult result = RabbitMessageProcessingResult.CantBeProcessed;

				try
				{
					object data = _converter.Deserialize(message.Body.ToArray(), type);

					result = await action.Invoke(data);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Error in queue {QueueName}.", _queueName);
					_reporter.ProcessException(_tag, ex, $"Error in queue {_queueName}.");
				}

				// IsProcessed is checked first, so any combined result that includes Processed is
				// acknowledged.
				if (result.IsProcessed)
				{
					channel.BasicAck(message.DeliveryTag, false);
				}
				else if (result.IsNeedReQueue)
				{
					channel.BasicNack(message.DeliveryTag, false, true);
				}
				else
				{
					channel.BasicNack(message.DeliveryTag, false, false);
				}
			};

			// Prefetch of one means each consumer holds at most one unacknowledged message.
			// Parallelism therefore equals the number of Consume calls.
			channel.BasicQos(0, 1, false);

			// Uses manual acknowledgement, and the handler above acks or nacks every delivery.
			channel.BasicConsume(_queueName, false, consumer);

			_consumers.Add(consumer);
		}

		void IRabbitQueue.BindWith(RabbitExchangeName exchange)
		{
			using (IModel channel = _connection.CreateModel())
			{
				// Uses the routing key from the settings, so every exchange this queue binds to
				// gets the same key.
				channel.QueueBind(_queueName, exchange.Value, _routingKey);
			}
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_isDisposed)
			{
				return;
			}

			if (disposing)
			{
				if (_consumers != null)
				{
					foreach (IBasicConsumer? consumer in _consumers)
					{
						// Each consumer's own channel is closed and then disposed; the shared
						// connection is not touched.
						consumer?.Model?.Close();
						consumer?.Model?.Dispose();
					}
				}
			}

			_isDisposed = true;
		}

		/// <summary>
		/// Example: Prefix "app", Delimiter "_" and queue "orders" give "app_orders". A blank or
		/// whitespace Prefix gives "orders".
		/// </summary>
		private static string CreateQueueName(RabbitQueueName queueName, RabbitConnectionSettings settings)
		{
			if (string.IsNullOrWhiteSpace(settings.Prefix))
			{
				return queueName.Value;
			}

			return settings.Prefix + settings.Delimiter + queueName.Value;
		}

		/// <summary>
		/// Classic returns no arguments, so the server's default queue type is used. Quorum sets
		/// x-queue-type, and any other enum value throws.
		/// </summary>
		private static Dictionary<string, object>? PrepareQueueArguments(RabbitQueueType type)
		{
			if (RabbitQueueType.Classic == type)
			{
				return null;
			}
			else if (RabbitQueueType.Quorum == type)
			{
				return new Dictionary<string, object>() {
					{ "x-queue-type", "quorum" }
				};
			}
			else
			{
				throw new NotImplementedException($"Not implement behavior for {nameof(RabbitQueueType)} with value {type}");
			}
		}
	}
}
