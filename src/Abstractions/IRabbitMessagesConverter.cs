/*
 * Turns message objects into bytes and back. The generic extension deserializes to a runtime type
 * and then casts, so a result of another type throws InvalidCastException.
 */
using System;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitMessagesConverter
	{
		byte[] Serialize<T>(T data);
		object Deserialize(byte[] bytes, Type type);
	}

    public static class IRabbitMessagesConverter_Extensions
    {
        public static T Deserialize<T>(this IRabbitMessagesConverter converter, byte[] bytes)
        {
			object data =  converter.Deserialize(bytes, typeof(T));

			return (T)data;
        }
    }
}
