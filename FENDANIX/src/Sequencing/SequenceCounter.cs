/*
 * Hands out sequence numbers shared across the process under one lock, each counter seeded at
 * random on first use and wrapping back to 1.
 */
using System;
namespace Sequencing
{
	internal class SequenceCounter
	{
		private static object syncRoot;
		private static uint uintSequence;
		private static byte byteSequence;
		private static Random random;
		private SequenceCounter()
		{
		}
		/// <summary>
		/// Returns values from 1 to int.MaxValue, and after int.MaxValue the next call gives 1.
		/// </summary>
		public static uint NextUInt()
		{
			lock (SequenceCounter.syncRoot)
			{
				if (uintSequence == 0u)
				{
					SequenceCounter.uintSequence = Convert.ToUInt32(SequenceCounter.random.Next(0, int.MaxValue));
				}
				if (SequenceCounter.uintSequence == int.MaxValue)
				{
					SequenceCounter.uintSequence = 0u;
				}
				return ++SequenceCounter.uintSequence;
			}
		}
		/// <summary>
		/// The seed runs from 0 to 254, so results run from 1 to 255 and then wrap to 1.
		/// </summary>
		public static byte NextByte()
		{
			lock (SequenceCounter.syncRoot)
			{
				if (byteSequence == 0)
				{
					SequenceCounter.byteSequence = Convert.ToByte(SequenceCounter.random.Next(0, byte.MaxValue));
				}
				if (SequenceCounter.byteSequence == byte.MaxValue)
				{
					SequenceCounter.byteSequence = 0;
				}
				return ++SequenceCounter.byteSequence;
			}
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
