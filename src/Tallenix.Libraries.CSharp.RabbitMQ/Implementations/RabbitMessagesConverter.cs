/*
 * Serializes messages as JSON text encoded in UTF-8 with Newtonsoft.Json default settings, and
 * reverses both steps to read them. The JSON literal null deserializes to a null object.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations
{
	internal sealed class RabbitMessagesConverter : IRabbitMessagesConverter
	{
		private readonly Encoding _encoding;

		public RabbitMessagesConverter()
		{
			_encoding = Encoding.UTF8;
		}

		byte[] IRabbitMessagesConverter.Serialize<T>(T data)
		{
			string text = JsonConvert.SerializeObject(data);

			return _encoding.GetBytes(text);
		}

		object IRabbitMessagesConverter.Deserialize(byte[] bytes, Type type)
		{
			string text = _encoding.GetString(bytes);

			return JsonConvert.DeserializeObject(text, type);
		}
	}
}
