/*
 * Contract for a disposable RabbitMQ exchange that publishes typed objects or raw bytes and
 * exposes its underlying channel.
 */
using RabbitMQ.Client;
using System;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitExchange: IDisposable
	{
		void Initialize(bool allowDelay);

		void Publish<T>(T data, TimeSpan? delay = null, TimeSpan? expiration = null);
		void Publish(byte[] data, TimeSpan? delay = null, TimeSpan? expiration = null);

		IModel GetModel();
	}
}
