using System;
using System.Threading;
namespace Sequencing
{
	/// <summary>
	/// Hands out sequence numbers shared by all callers. One lock guards both counters, so the same
	/// value is not produced twice within one wrap.
	/// </summary>
	internal class SequenceCounter
	{
		private static object syncRoot;
		private static uint uintSequence;
		private static byte byteSequence;
		private static Random random;
		private SequenceCounter()
		{
		}
		public static uint NextUInt()
		{
			object obj;
			Monitor.Enter(obj = SequenceCounter.syncRoot);
			uint increment;
			uint next;
			try
			{
				// Zero means "not started yet", so the first call starts from a random point
				// instead of 1.
				if (uintSequence == 0u)
				{
					SequenceCounter.uintSequence = Convert.ToUInt32(SequenceCounter.random.Next(0, Convert.ToInt32(int.MaxValue)));
				}
				// Wraps so results stay in 1..2147483647; the call after 2147483647 returns 1.
				if (SequenceCounter.uintSequence == 2147483647u)
				{
					SequenceCounter.uintSequence = 0u;
				}
				increment = 1u;
				SequenceCounter.uintSequence += increment;
				next = SequenceCounter.uintSequence;
			}
			finally
			{
				Monitor.Exit(obj);
			}
			return next;
		}
		public static byte NextByte()
		{
			object obj;
			Monitor.Enter(obj = SequenceCounter.syncRoot);
			byte increment;
			byte next;
			try
			{
				if (byteSequence == 0)
				{
					SequenceCounter.byteSequence = Convert.ToByte(SequenceCounter.random.Next(0, Convert.ToInt32(255)));
				}
				// The byte counter wraps after 255 back to 1, so 0 is never handed out.
				if (SequenceCounter.byteSequence == 255)
				{
					SequenceCounter.byteSequence = 0;
				}
				increment = 1;
				SequenceCounter.byteSequence += increment;
				next = SequenceCounter.byteSequence;
			}
			finally
			{
				Monitor.Exit(obj);
			}
			return next;
		}
		static SequenceCounter()
		{
			SequenceCounter.syncRoot = new object();
			SequenceCounter.uintSequence = 0u;
			SequenceCounter.byteSequence = 0;
			SequenceCounter.random = new Random();
		}
	}
}
