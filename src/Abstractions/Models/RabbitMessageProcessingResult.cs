/*
 * Message outcome stored as bit flags, so results combined with + can carry several outcomes at
 * once.
 */
namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models
{
    public readonly struct RabbitMessageProcessingResult
    {
        private readonly ProcessingResult _result;
        private RabbitMessageProcessingResult(ProcessingResult result)
        {
            _result = result;
        }

		public static RabbitMessageProcessingResult CantBeProcessed => new RabbitMessageProcessingResult(ProcessingResult.CantBeProcessed);
        public static RabbitMessageProcessingResult NeedReQueue => new RabbitMessageProcessingResult(ProcessingResult.NeedReQueue);
        public static RabbitMessageProcessingResult Processed => new RabbitMessageProcessingResult(ProcessingResult.Processed);

        public bool IsCantBeProcessed => Is(ProcessingResult.CantBeProcessed);
        public bool IsNeedReQueue => Is(ProcessingResult.NeedReQueue);
        public bool IsProcessed => Is(ProcessingResult.Processed);

		/// <summary>
		/// Bitwise OR of both flags. Processed (8) + NeedReQueue (4) gives 12, for which
		/// IsProcessed and IsNeedReQueue are both true; RabbitQueue checks IsProcessed first and
		/// acknowledges the message.
		/// </summary>
		public static RabbitMessageProcessingResult operator +(RabbitMessageProcessingResult left, RabbitMessageProcessingResult right)
        {
			ProcessingResult next = left._result | right._result;

            return new RabbitMessageProcessingResult(next);
		}

		/// <summary>
		/// A default-constructed value has flags 0, so every Is check is false and RabbitQueue
		/// rejects such a message without requeue.
		/// </summary>
		private bool Is(ProcessingResult target) => (_result & target) == target;

        private enum ProcessingResult
        {
            CantBeProcessed = 1,

            NeedReQueue = 4,
            Processed = 8
        }
    }
}
