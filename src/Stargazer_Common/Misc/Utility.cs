using System;
using UnityEngine;
using MagickaServerUtil.Data;
using MagickaServer.Client.Interfaces;

public class Utility : BaseUtility {
	private Utility() { }

	public const float PerspectiveDepthCorrectionValue = 0.3f;

	public static void UnusedVar(object obj) {}

	/// <summary>
	/// Converts a specified list of UnityLayers into a combined bitmask.
	/// </summary>
	public static UnityLayerMasks ToLayerMask(UnityLayer[] layerList) {
		// An empty list gives None. Each layer value is used as a bit index, so layers must be 0
		// to 31.
		UnityLayerMasks mask = UnityLayerMasks.None; 
		foreach (UnityLayer layer in layerList) {
			mask |= ((UnityLayerMasks)(1 << (int)layer));
		}
		return mask;
	}

	/// <summary>
	/// Converts a single UnityLayer into a bitmask.
	/// </summary>
	public static UnityLayerMasks ToLayerMask(UnityLayer layer) {
		return (UnityLayerMasks)(1 << (int)layer);
	}

	/// <summary>
	/// Recurses, so the whole child hierarchy gets the layer.
	/// </summary>
	public static void SetLayer(GameObject obj, UnityLayer layer) {
		// Set the layer for this object
		obj.layer = (int)layer;

		// Enumerate through all children
		int nrOfChildren = obj.transform.childCount;
		for (int childIndex = 0; childIndex < nrOfChildren; childIndex++) {
			SetLayer(obj.transform.GetChild(childIndex).gameObject, layer);
		}
	}

	public static void TurnObjectTo(GameObject obj, Vector3 to) {
		Vector3 diff = to - obj.transform.position;

		Vector2 x = new Vector2(1, 0);
		Vector3 eulers = obj.transform.localEulerAngles;
		eulers.z = Vector2.Angle(x, new Vector2(diff.x, diff.y));

		if (diff.y < 0) {
			eulers.z = -eulers.z;
		}

		obj.transform.localEulerAngles = eulers;
	}

	/// <summary>
	/// Returns degrees in (-180, 180], measured from +x in the XY plane. Z is ignored.
	/// Vector2.Angle is unsigned, so the sign comes from the y offset.
	/// </summary>
	public static float AngleBetween(Vector3 from, Vector3 to) {
		Vector3 diff = to - from;

		Vector2 x = new Vector2(1, 0);
		Vector2 rt = new Vector2(diff.x, diff.y);

		float result = Vector2.Angle(x, rt);

		if (rt.y < 0) {
			result = -result;
		}

		return result;
	}

	/// <summary>
	/// The angle here is in radians, unlike the degree values returned by AngleBetween.
	/// </summary>
	public static Vector3 AngleToVector3(float angle) {
		return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
	}

	public static float RotateAngleTo(float angle, float target, float turnDist) {
		// Wraps the difference so the turn goes the short way. Example: angle 170, target -170
		// gives delta 20, not -340. The result is not wrapped again, so it may leave [-180, 180).
		float delta = Cycle(target - angle, -180.0f, 180.0f);

		float turnDelta = Mathf.Clamp(delta, -turnDist, turnDist);
		return angle + turnDelta;
	}

	public static void RotateObjectTo(GameObject obj, WorldPosition to, float turnDist) {
		Vector3 diff = (Vector3)to - obj.transform.position;

		Vector2 x = new Vector2(1, 0);
		Vector2 rt = new Vector2(diff.x, diff.y);
		float angle = Vector2.Angle(x, rt);

		if (rt.y < 0) {
			angle = -angle;
		}

		// Compares against the local z euler angle, then turns by at most turnDist degrees
		// relative to the current rotation.
		float delta = Cycle(angle - obj.transform.localEulerAngles.z, -180.0f, 180.0f);

		float turnDelta = Mathf.Clamp(delta, -turnDist, turnDist);

		obj.transform.Rotate(new Vector3(0, 0, turnDelta));
	}

	/// <summary>
	/// Wraps x into [min, max) and requires max &gt; min. Example: Cycle(190, -180, 180) gives
	/// -170.
	/// </summary>
	public static float Cycle(float x, float min, float max) {
		float delta = max - min;

		float t = (x - min) / delta;
		t = t - Mathf.Floor(t);

		return min + t * delta;
	}

	public static float SawWave(float t) {
		return t - Mathf.Floor(t);
	}

	public static void GUIResetList(Transform list) {
		for (int childIndex = 0; childIndex < list.childCount; childIndex++) {
			NGUITools.SetActive(list.GetChild(childIndex).gameObject, false);
		}
	}

	/// <summary>
	/// Hands out the prototype first, then any inactive sibling, and clones only when neither is
	/// free. GUIResetList deactivates the prototype too, so a reset list starts by reusing it.
	/// </summary>
	public static GameObject GUIGetNextListItemObject(Transform list, GameObject prototype) {
		if (!prototype.active) {
			NGUITools.SetActive(prototype, true);
			return prototype;
		}

		for (int childIndex = 0; childIndex < list.childCount; childIndex++) {
			GameObject child = list.GetChild(childIndex).gameObject;
			if (child == prototype || child.active) {
				continue;
			}

			NGUITools.SetActive(child, true);
			return child;
		}

		// The prototype is active at this point, so the clone is active as well.
		GameObject newChild = (GameObject)GameObject.Instantiate(prototype);

		newChild.transform.position = prototype.transform.position;
		newChild.transform.parent = prototype.transform.parent;
		// Assigned after reparenting so the clone ends up with the prototype's local scale.
		newChild.transform.localScale = prototype.transform.localScale;

		return newChild;
	}

	/// <summary>
	/// Writes an integer in a variable length way.
	/// The every byte has its most significant bit indicate if another byte should follow.
	/// The int is split into 7 bit chunks distributed on all the bytes written.
	/// Values less than 128 will thereby be written using a single byte.
	/// </summary>
	/// <param name="writer">The BinaryWriter to write to.</param>
	/// <param name="len">The length to write.</param>
	public static void WriteLength(System.IO.BinaryWriter writer, int len) {
		// A negative len becomes a large uint here, so it takes five bytes. Example: 300 is
		// written as 0xAC, 0x02 (low seven bits 0x2C with the continue bit, then 300 >> 7 = 2).
		uint num = (uint)len;

		// A do-while, so zero still writes one byte, 0x00.
		do {
			if (num < 128) {
				writer.Write((byte)num);
			} else {
				uint data = num & 0x7F; // & 0111 1111
				writer.Write((byte)(data | 0x80));
			}
			num = (num >> 7);
		} while (num > 0);
	}


	/// <summary>
	/// Reads an int using the method described by WriteLength().
	/// </summary>
	/// <param name="reader">The BinaryReader to read from.</param>
	/// <returns>The length as an int.</returns>
	public static int ReadLength(System.IO.BinaryReader reader) {
		int len = 0;

		// Reading stops at the first byte below 128. Bytes are added low chunk first, matching the
		// order WriteLength uses.
		for (int i = 0; i < 6; ++i) {
			int shiftCount = (i * 7);
			byte data = reader.ReadByte();

			if (data < 128) {
				// The most significant bit is zero.
				len += (data << (shiftCount & 31));
				break;
			}
			len += ((data & 0x7F) << (shiftCount & 31));
		}

		return len;
	}

	/// <summary>
	/// Writes a big array of bools efficiently to the writer.
	/// Each byte written represents up to 8 units, each unit the boolean for the array element.
	/// If the array is "dynamic", its length will be written as a var-length integer first.
	/// </summary>
	/// <param name="writer">The BinaryWriter to write to.</param>
	/// <param name="array">The array to write.</param>
	/// <param name="dynamic">True to write length first.</param>
	public static void WriteBoolArray(System.IO.BinaryWriter writer, bool[] array, bool dynamic = false) {
		// Rounds up. Example: 10 bools take 2 bytes, with array[0] in bit 0 and unused high bits
		// left zero.
		int numPackets = array.Length / 8 + (array.Length % 8 != 0 ? 1 : 0);

		if (dynamic) {
			WriteLength(writer, array.Length);
		}

		for (int i = 0; i < numPackets; i++) {
			byte data = 0;

			int offset = i * 8;

			for (int j = 0; j < 8 && (offset + j) < array.Length; j++) {
				data |= (byte)((array[offset + j] ? 1 : 0) << j);
			}

			writer.Write(data);
		}
	}

	/// <summary>
	/// Reads an array of bools from the reader. If the array is "dynamic" its length is read
	/// from the buffer first as a var-length integer, before the array chunk. Otherwise
	/// the length must be specified as the size parameter.
	/// </summary>
	/// <param name="reader">The BinaryReader to read from.</param>
	/// <param name="count">The size of the array if it is not dynamic. Ignored if dynamic.</param>
	/// <param name="dynamic">Whether or not the size should be read as a var-length integer.</param>
	/// <returns>The read array.</returns>
	public static bool[] ReadBoolArray(System.IO.BinaryReader reader, int count, bool dynamic = false) {
		// Without dynamic, the caller must pass the same count the writer used, or the byte stream
		// goes out of step.
		if (dynamic) {
			count = ReadLength(reader);
		}

		bool[] bits = new bool[count];

		int numPackets = count / 8 + (count % 8 != 0 ? 1 : 0);

		for (int i = 0; i < numPackets; i++) {
			byte data = reader.ReadByte();

			int offset = i * 8;

			for (int j = 0; j < 8 && (offset + j) < bits.Length; j++) {
				bits[offset + j] = (data & (1 << j)) != 0;
			}
		}

		return bits;
	}

	private static int ByteAndShift(bool f, int shift) {
		return (f ? 1 : 0) << shift;
	}

	private static bool GetBit(byte data, int bit) {
		return (data & (1 << bit)) != 0;
	}

	/// <summary>
	/// Writes 8 bool values in packed form in a single byte. The bits are written from least significant to most significant bit in the sequence specified.
	/// </summary>
	/// <param name="writer">The writer to write to.</param>
	/// <param name="f1">The first flag, which will be written to the first bit.</param>
	/// <param name="f2">The second flag, which will be written to the second bit.</param>
	/// <param name="f3">The third flag, which will be written to the third bit.</param>
	/// <param name="f4">The fourth flag, which will be written to the fourth bit.</param>
	/// <param name="f5">The fifth flag, which will be written to the fifth bit.</param>
	/// <param name="f6">The sixth flag, which will be written to the sixth bit.</param>
	/// <param name="f7">The seventh flag, which will be written to the seventh bit.</param>
	/// <param name="f8">The eigth flag, which will be written to the eigth bit.</param>
	public static void WriteByteFlags(System.IO.BinaryWriter writer, bool f1, bool f2 = false, bool f3 = false, bool f4 = false, bool f5 = false, bool f6 = false, bool f7 = false, bool f8 = false) {
		// f1 lands in bit 0 and f8 in bit 7, the same order ReadByteFlags returns them.
		byte data = (byte)(
					ByteAndShift(f1, 0) |
					ByteAndShift(f2, 1) |
					ByteAndShift(f3, 2) |
					ByteAndShift(f4, 3) |
					ByteAndShift(f5, 4) |
					ByteAndShift(f6, 5) |
					ByteAndShift(f7, 6) |
					ByteAndShift(f8, 7));

		writer.Write(data);
	}

	/// <summary>
	/// Reads 8 bits as bool from a single byte. The byte is read from the reader, the 8 bits from least to most significant in the returned bool array.
	/// </summary>
	/// <param name="reader">The reader to read from.</param>
	/// <returns>An array of 8 booleans read from one byte.</returns>
	public static bool[] ReadByteFlags(System.IO.BinaryReader reader) {
		bool[] res = new bool[8];

		byte data = reader.ReadByte();

		res[0] = GetBit(data, 0);
		res[1] = GetBit(data, 1);
		res[2] = GetBit(data, 2);
		res[3] = GetBit(data, 3);
		res[4] = GetBit(data, 4);
		res[5] = GetBit(data, 5);
		res[6] = GetBit(data, 6);
		res[7] = GetBit(data, 7);

		return res;
	}

	public static void DestroyMaterial(Material obj) {
		// Only materials with a negative instance ID are destroyed; others are left as they are.
		if (obj.GetInstanceID() < 0) {
			UnityEngine.Object.Destroy(obj);
		}
	}

	public static string FacebookColorS {
		get { return "[698AD1]"; }
	}

	public static Color FacebookColor {
		get { return new Color32(105, 138, 209, 255); }
	}

	public static bool IsFacebookFriend(Guid guid) {
		foreach (var b in Services.LocalProfile.GetFriendlyBuddies()) {
			if (b.Id.Id == guid && b.FacebookFriend) {
				return true;
			}
		}

		foreach (var b in Services.LocalProfile.GetBlacklistedBuddies()) {
			if (b.Id.Id == guid && b.FacebookFriend) {
				return true;
			}
		}

		return false;
	}

	public static IBuddy ReplaceWithFacebookBuddy(IBuddy buddy) {
		foreach (IBuddy b in Services.LocalProfile.GetFriendlyBuddies()) {
			if (b.Id.Id == buddy.Id.Id && buddy.FacebookFriend) {
				return b;
			}
		}

		foreach (IBuddy b in Services.LocalProfile.GetBlacklistedBuddies()) {
			if (b.Id.Id == buddy.Id.Id && buddy.FacebookFriend) {
				return b;
			}
		}

		return buddy;
	}
}
