// Stand-in for Unity's legacy networking (BitStream): the values written are read back in the same order.
using System.Collections.Generic;

namespace UnityEngine
{
	public class BitStream
	{
		readonly Queue<object> values = new Queue<object>();

		public bool isWriting { get; private set; }

		public void Serialize(ref float value) { value = Pass(value); }
		public void Serialize(ref int value) { value = Pass(value); }
		public void Serialize(ref Vector3 value) { value = Pass(value); }

		T Pass<T>(T value)
		{
			if (isWriting)
			{
				values.Enqueue(value);
				return value;
			}
			return values.Count > 0 ? (T)values.Dequeue() : value;
		}
	}
}
