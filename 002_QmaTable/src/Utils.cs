/*
 * Static helpers for a Unity game client, grouped by concern. Animation and touch-wait coroutines
 * are meant to be yielded from a caller's coroutine. GZip, AES and SHA-1 helpers work on whole
 * byte arrays, and the compression path writes into the private chunked stream at the bottom of
 * the class. Date, URL, text and UI helpers read shared game state such as server time, the cached
 * server URL, the string table and the account file. The only mutable static state is the daily
 * separation hour that the date helpers read.
 */
using static Master;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Unity.IO.Compression;

public class Utils
{
	public Utils()
	{
	}

	/// <summary>
	/// Casts the layer enum to its integer value and defers to the integer overload.
	/// </summary>
	public static void SetLayerIdRecursive(GameObject obj, TagLayerTypes.Layer idLayer)
	{
		Utils.SetLayerIdRecursive(obj, (int)idLayer);
	}

	/// <summary>
	/// Depth-first: sets this object's layer, then recurses into each child, so the whole hierarchy
	/// below obj ends up on the same layer.
	/// </summary>
	public static void SetLayerIdRecursive(GameObject obj, int idLayer)
	{
		obj.layer = idLayer;
		int childCount = obj.transform.childCount;

		for (int i = 0; i < childCount; i++)
		{
			Utils.SetLayerIdRecursive(obj.transform.GetChild(i).gameObject, idLayer);
		}
	}
	
	/// <summary>
	/// Runs a second collection after finalizers finish, so objects released only by their
	/// finalizers are reclaimed in the same call.
	/// </summary>
	public static void GCMemory()
	{
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
	}

	/// <summary>
	/// Unloads unused assets and forces a full GC between two end-of-frame waits, so it has to be
	/// started as a coroutine and takes at least one frame.
	/// </summary>
	public static IEnumerator UnloadUnusedAssets()
	{
		PcTimer pc = new PcTimer();

		yield return new WaitForEndOfFrame();
		Resources.UnloadUnusedAssets();

		Utils.GCMemory();

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Maps the runtime platform to a name. Editor platforms report "Android", and any platform not
	/// listed returns an empty string.
	/// </summary>
	public static string GetPlatformName()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android: return "Android";
			case RuntimePlatform.IPhonePlayer: return "iOS";
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor: return "Android";
			case RuntimePlatform.WindowsPlayer: return "Windows";
		}

		return string.Empty;
	}

	/// <summary>
	/// Returns 1 for iOS players, 2 for Android players and 3 for everything else, including the
	/// editor.
	/// </summary>
	public static int GetPlatformId()
	{
		int ret = 3;
		switch (Application.platform)
		{
			case RuntimePlatform.Android: ret = 2; break;
			case RuntimePlatform.IPhonePlayer: ret = 1; break;
			default: ret = 3; break;
		}

		return ret;
	}
	
	public static IEnumerator WaitAnimEnd(GameObject obj)
	{
		var anim = obj.GetComponent<Animator>();
		yield return Utils.WaitAnimEnd(anim);
	}

	/// <summary>
	/// Waits on layer 0 while a transition to another clip is pending or the current state's
	/// normalized time is below 1, so a looping state or an animator with no clip never ends the
	/// wait.
	/// </summary>
	public static IEnumerator WaitAnimEnd(Animator anim)
	{
		yield return new WaitWhile(delegate
		{
			if (anim.GetNextAnimatorClipInfoCount(0) > 0)
				return true;
			return (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);
		});
	}

	/// <summary>
	/// Waits until layer 0's current state has the short-name hash of name and has reached
	/// normalized time 1. Frames spent in any other state keep the wait going.
	/// </summary>
	public static IEnumerator WaitAnimEnd(Animator anim, string name)
	{
		var hash = Animator.StringToHash(name);
		yield return new WaitWhile(delegate
		{
			var info = anim.GetCurrentAnimatorStateInfo(0);
			if (info.shortNameHash != hash)
				return true;
			return (info.normalizedTime < 1.0f);
		});
	}

	/// <summary>
	/// A missing Animator ends the coroutine without destroying obj. An empty trigger skips
	/// SetTrigger, and the object is destroyed once the named state finishes.
	/// </summary>
	public static IEnumerator StartAnimWithDestroy(GameObject obj, string trigger, string state)
	{
		var anim = obj.GetComponent<Animator>();

		if (anim == null)
			yield break;

		if (trigger.CompareTo(string.Empty) != 0)
			anim.SetTrigger(trigger);

		yield return Utils.WaitAnimEnd(anim, state);
		UnityEngine.Object.Destroy(obj.gameObject);
	}

	/// <summary>
	/// Activates obj, waits for its Animator to finish, waits exitDelay more seconds, then
	/// deactivates it.
	/// </summary>
	public static IEnumerator StartAnimWithDisable(GameObject obj, float exitDelay = 0f)
	{
		obj.SetActive(true);
		yield return Utils.WaitAnimEnd(obj);
		yield return new WaitForSeconds(exitDelay);
		obj.SetActive(false);
	}

	/// <summary>
	/// The first dot-separated segment of the full path is taken as the layer name. For example,
	/// "Base Layer.Idle" looks up layer "Base Layer" and checks that it holds the full-path hash.
	/// </summary>
	public static bool IsExistState(Animator anim, string fullPathStateName)
	{
		var hash = Animator.StringToHash(fullPathStateName);
		var split = fullPathStateName.Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries);
		var index = anim.GetLayerIndex(split[0]);
		return anim.HasState(index, hash);
	}

	/// <summary>
	/// Returns the length of the first clip in the controller with this name, or 0 if no clip
	/// matches.
	/// </summary>
	public static float GetAnimationTime(Animator anim, string _animationName)
	{
		float ret = 0.0f;

		var controller = anim.runtimeAnimatorController;
		for (int i = 0; i < controller.animationClips.Length; ++i)
		{
			if (controller.animationClips[i].name == _animationName)
			{
				ret = controller.animationClips[i].length;
				break;
			}
		}

		return ret;
	}

	/// <summary>
	/// True only on the frame the single tracked touch reaches the Ended phase.
	/// </summary>
	public static bool IsSkipTouched()
	{
		var touch = QMAInput.GetSingleTouch();
		if (touch != null && touch.phase == TouchPhase.Ended)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Polls once per frame until a touch ends, then yields one more frame before completing.
	/// </summary>
	public static IEnumerator CoTouchWait()
	{
		while (true)
		{
			if (IsSkipTouched())
				break;
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Accumulates frame time until time is reached or a touch ends. The callback runs only on a
	/// touch, never on timeout.
	/// </summary>
	public static IEnumerator CoTouchBreakWait(float time, UnityAction touchedCallback = null)
	{
		float counter = 0;
		while (counter < time)
		{
			counter += Time.deltaTime;

			if (IsSkipTouched())
			{
				if (touchedCallback != null)
				{
					touchedCallback();
				}

				break;
			}

			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// Elapsed time is clamped to time, so the callback's last value is exactly time. For example,
	/// time 1.0 with 0.4 s frames reports 0.4, 0.8 and 1.0, then stops. time 0 reports 0 once and
	/// yields one frame.
	/// </summary>
	public static IEnumerator CoWaitTime(float time, UnityAction<float> elapsedCallback = null, Func<bool> querySkip = null)
	{
		float elapsedTime = 0.0f;
		bool bProc = true;
		while (bProc)
		{
			elapsedTime = Mathf.Min(time, elapsedTime + Time.deltaTime);

			if (querySkip != null)
			{
				// A skip reports time at once and ends the wait in the same frame.
				if (querySkip())
				{
					if (elapsedCallback != null)
					{
						elapsedCallback(time);
					}
					bProc = false;
					yield break;
				}
			}

			if (elapsedCallback != null)
			{
				elapsedCallback(elapsedTime);
			}
			bProc = elapsedTime < time;
			yield return null;
		}
	}

	/// <summary>
	/// Searches obj itself and all descendants, including inactive ones is not requested, and
	/// returns the first exact name match in GetComponentsInChildren order, or null.
	/// </summary>
	public static Transform TransformFindChildRecursive(Transform obj, string name)
	{
		var transforms = obj.gameObject.GetComponentsInChildren<Transform>();
		foreach (var t in transforms)
		{
			if (t.gameObject.name.CompareTo(name) == 0)
			{
				return t;
			}
		}

		return null;
	}

	/// <summary>
	/// The chunk size hint is half the input rounded down to a KiB multiple. For example, 100000
	/// bytes gives 48 * 1024 = 49152. The stream raises any hint below 4096 to 4096. Returns null
	/// if compression throws.
	/// </summary>
	public static byte[] EncodeGZip(byte[] src)
	{
		long size;
		if (src.Length < (1024))
		{
			size = 1024;
		}
		else
		{
			size = (src.Length / 2 / (1024)) * (1024);
		}

		try
		{
			using (var s = new GZipWriteMemStream((int)size))
			{
				using (GZipStream sComp = new GZipStream(s, CompressionMode.Compress))
				{
					// The GZipStream must be disposed before GetBytes so its final block and
					// trailer reach the memory stream.
					sComp.Write(src, 0, src.Length);
				}
				return s.GetBytes();
			}
		}
		catch (System.Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Inflates in 1024-byte reads, keeping each chunk, then concatenates them into one array sized
	/// to the total. Returns null if the data is not valid GZip or reading throws.
	/// </summary>
	public static byte[] DecodeGZip(byte[] src)
	{
		try
		{
			using (var s = new MemoryStream(src))
			{
				using (GZipStream sComp = new GZipStream(s, CompressionMode.Decompress))
				{
					int rc;
					var lines = new List<byte[]>();
					int rcTotal = 0;
					do
					{
						var line = new byte[1024];
						rc = sComp.Read(line, 0, line.Length);

						if (rc > 0)
						{
							if (rc < line.Length) Array.Resize(ref line, rc);
							lines.Add(line);
							rcTotal += rc;
						}
					} while (rc != 0);

					var bytes  = new byte[rcTotal];
					var offset = 0;
					foreach (var line in lines)
					{
						// Each chunk is trimmed to the bytes actually read, so the copies stay
						// contiguous.
						var copysize = rcTotal-offset > line.Length ? line.Length : rcTotal-offset;
						Array.Copy(line, 0, bytes, offset, copysize);
						offset += copysize;
					}
					
					return bytes;
				}
			}
		}
		catch (System.Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Key and IV come from the same PBKDF2 stream in order, first 32 bytes for the key and then 16
	/// for the IV, so swapping the two calls changes both values.
	/// </summary>
	private static AesManaged MakeAesManaged(string pass, ref byte[] salt)
	{
		var derive = new Rfc2898DeriveBytes(pass, salt);
		var key = derive.GetBytes(256 / 8);
		var iv  = derive.GetBytes(128 / 8);
		return Utils.MakeAesManagedKeyIv(ref key, ref iv);
	}

	private static AesManaged MakeAesManagedKeyIv(ref byte[] key, ref byte[] iv)
	{
		var aes = new AesManaged();
		aes.BlockSize	= 128;
		aes.KeySize		= 256;
		aes.Mode		= CipherMode.CBC;
		aes.Padding		= PaddingMode.PKCS7;
		aes.Key			= key;
		aes.IV			= iv;
		return aes;
	}

	/// <summary>
	/// Repeats str until it has at least 8 characters, which Rfc2898DeriveBytes needs as a minimum
	/// salt length. For example, "abc" becomes "abcabcabc". Non-ASCII characters encode as '?'.
	/// </summary>
	public static byte[] MakeSalt(string str)
	{
		if (str.Length == 0)
		{
			throw new System.Exception("length is 0");
		}

		var source = str;
		while (source.Length < 8)
		{
			source += str;
		}

		return Encoding.ASCII.GetBytes(source);
	}

	public static byte[] EncryptAes(byte[] src, string pass, byte[] salt)
	{
		using (var aes = Utils.MakeAesManaged(pass, ref salt))
		{
			return Utils.EncryptAes(src, aes);
		}
	}

	/// <summary>
	/// Feeds the input one 16-byte block at a time and ends with TransformFinalBlock, which adds
	/// PKCS7 padding.
	/// </summary>
	public static byte[] EncryptAes(byte[] src, AesManaged aes)
	{
		using (var enc = aes.CreateEncryptor(aes.Key, aes.IV))
		{
			// http://stackoverflow.com/questions/8817679/how-does-cryptostreamflushfinalblock-work
			// 末尾長ちょうどは末尾ブロックで書き込みできないので１ブロック余分に確保
			int blkSize = aes.BlockSize / 8;
			// Input rounded up to whole blocks plus one block. For example, 32 bytes gives 48,
			// enough for the extra padding block a block-aligned input produces, while 20 bytes
			// gives 48 but yields only 32.
			int size = (src.Length + blkSize - 1) / blkSize * blkSize + blkSize;
			var data = new byte[size];

			int rest = src.Length;
			int offset = 0;
			int pos = 0;
			while (rest != 0)
			{
				int rc = rest > blkSize ? blkSize : rest;

				// The last chunk goes through TransformFinalBlock whether it is partial or a full
				// block. An empty source skips the loop and returns an empty array.
				if (rc < blkSize || rc == rest)
				{
					var temp = enc.TransformFinalBlock(src, offset, rc);
					temp.CopyTo(data, pos);
					pos += temp.Length;
				}
				else
				{
					pos += enc.TransformBlock(src, offset, rc, data, pos);
				}

				rest   -= rc;
				offset += rc;
			}

			if (pos == data.Length) return data;

			Array.Resize(ref data, pos);

			return data;
		}
	}

	public static byte[] DecryptAes(byte[] src, int offset, string pass, byte[] salt)
	{
		using (var aes = Utils.MakeAesManaged(pass, ref salt))
		{
			return Utils.DecryptAes(src, offset, aes);
		}
	}

	/// <summary>
	/// Decrypts from offset to the end of src. The decryptor may hold back the last block until
	/// TransformFinalBlock, which strips the PKCS7 padding, so writePos ends below the input length
	/// and the result is trimmed.
	/// </summary>
	public static byte[] DecryptAes(byte[] src, int offset, AesManaged aes)
	{
		using (var dec = aes.CreateDecryptor(aes.Key, aes.IV))
		{
			int blkSize = aes.BlockSize / 8;
			var result = new byte[src.Length - offset];
			var rest = src.Length - offset;
			var readPos = offset;
			var writePos = 0;
			while (rest != 0)
			{
				int rc = rest > blkSize ? blkSize : rest;

				if (rc < blkSize || rc == rest)
				{
					byte[] temp = dec.TransformFinalBlock(src, readPos, rc);
					temp.CopyTo(result, writePos);
					writePos += temp.Length;
				}
				else
				{
					writePos += dec.TransformBlock(src, readPos, rc, result, writePos);
				}

				rest -= rc;
				readPos += rc;
			}

			if (writePos == result.Length) return result;

			Array.Resize(ref result, writePos);

			return result;
		}
	}

	/// <summary>
	/// SHA-1 of the ASCII bytes as 40 uppercase hex characters.
	/// </summary>
	public static string MakeHashName(string name)
	{
		using (var sha1 = new SHA1Managed())
		{
			var hash = sha1.ComputeHash(Encoding.ASCII.GetBytes(name));
			var hashStr = Utils.ByteArrayToHexString(hash);
			return hashStr;
		}
	}

	public static string ByteArrayToHexString(byte[] ba)
	{
		StringBuilder hex = new StringBuilder(ba.Length * 2);
		foreach (byte b in ba)
			hex.AppendFormat("{0:X2}", b);
		return hex.ToString();
	}

	/// <summary>
	/// Reads two hex digits per byte. An odd-length string drops its last character, so "0AF" gives
	/// a single byte 0x0A.
	/// </summary>
	public static byte[] HexStringToByteArray(string str)
	{
		var size = str.Length / 2;
		var dst = new byte[size];
		for (var i = 0; i < size; ++i)
		{
			var bin = System.Convert.ToInt32(str.Substring(i * 2, 2), 16);
			dst[i] = ((byte)bin);
		}
		return dst;
	}
	private static HashAlgorithm GetHashAlgorithm()
	{
		return new SHA1Managed();
	}

	public static byte[] GetStreamHash(Stream stream)
	{
		using (var hashAlgorithm = Utils.GetHashAlgorithm())
		{
			return hashAlgorithm.ComputeHash(stream);
		}
	}

	/// <summary>
	/// Hashes a stream incrementally so a caller can poll progress between steps.
	/// </summary>
	public class StreamHashCompute
	{
		private Stream m_Stream;
		private byte[] m_Hash;
		/// <summary>
		/// Volatile so reads of progress from another thread see the latest value written by
		/// Compute.
		/// </summary>
		private volatile float m_Progress;
		private long m_StreamSize;
		private long m_ProgressSize;
		private HashAlgorithm m_HashAlgorithm = Utils.GetHashAlgorithm();

		public StreamHashCompute(Stream stream)
		{
			m_Stream = stream;
			m_StreamSize = 0;
			m_StreamSize = stream.Length;
			m_ProgressSize = 0;
		}

		public byte[] hash { get { return m_Hash; } }
		public float progress { get { return m_Progress; } }

		/// <summary>
		/// Each call reads one 16 KiB chunk. A full chunk is added to the hash; a shorter read,
		/// including 0, finalizes it and publishes hash. For example, a 40 KiB stream needs three
		/// calls (16, 16, 8 KiB). A length that is an exact multiple of 16 KiB finalizes on the
		/// extra call that reads 0. Hash stays null until then.
		/// </summary>
		public void Compute()
		{
			var buffer = new byte[16 * 1024];
			var hashAlgorithm = m_HashAlgorithm;
			{
				var rc = m_Stream.Read(buffer, 0, buffer.Length);
				if (rc != buffer.Length)
				{
					hashAlgorithm.TransformFinalBlock(buffer, 0, rc);
				}
				else
				{
					hashAlgorithm.TransformBlock(buffer, 0, rc, null, 0);
				}
				m_ProgressSize += rc;
				// A zero-length stream leaves progress at 0 rather than dividing by zero.
				if (m_StreamSize != 0)
				{
					m_Progress = (float)(((double)m_ProgressSize) / ((double)m_StreamSize));
				}
				if (rc != buffer.Length)
				{
					m_Hash = hashAlgorithm.Hash;
				}
			}
		}
	}

	public static byte[] GetMemoryHash(ref byte[] data)
	{
		using (var hashAlgorithm = Utils.GetHashAlgorithm())
		{
			return hashAlgorithm.ComputeHash(data);
		}
	}

	/// <summary>
	/// Different lengths fail at once; otherwise the loop returns false at the first mismatching
	/// byte.
	/// </summary>
	public static bool CompareBytes(ref byte[] hash1, ref byte[] hash2)
	{
		if (hash1.Length != hash2.Length)
		{
			return false;
		}

		for (int i = 0; i < hash1.Length; ++i)
		{
			if (hash1[i] != hash2[i])
				return false;
		}

		return true;
	}

	/// <summary>
	/// SHA-1 of the UTF-8 bytes, written as decimal byte values with no separators or padding. For
	/// example, bytes 10 and 255 give "10255".
	/// </summary>
	public static string GetSHA1String(string str)
	{
		string hash = string.Empty;
		var bytes = System.Text.Encoding.UTF8.GetBytes(str);
		using (var sha1 = new SHA1Managed())
		{
			var dest = sha1.ComputeHash(bytes);
			sha1.Clear();

			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < dest.Length; i++)
			{
				builder.Append(dest[i].ToString());
			}

			hash = builder.ToString();
		}

		return hash;
	}

	/// <summary>
	/// Percent roll. 0 is always false and 100 always true. Otherwise the draw is an integer from 0
	/// to 100, and prob 30 succeeds for draws 0 through 29.
	/// </summary>
	public static bool Lot(uint prob)
	{
		if (prob == 0)
		{
			return false;
		}
		if (prob == 100)
		{
			return true;
		}
		uint rnd = (uint)UnityEngine.Random.Range(0, 101);
		if (rnd < prob)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Float draw in [0, prob_max] truncated to uint. For example, prob_max 1000 and prob 250
	/// succeed when the truncated draw is below 250. prob 0 and prob == prob_max return without
	/// drawing.
	/// </summary>
	public static bool Lot(uint prob, uint prob_max)
	{
		if (prob == 0)
		{
			return false;
		}
		if (prob == prob_max)
		{
			return true;
		}
		uint rnd = (uint)UnityEngine.Random.Range(0f, (float)prob_max);
		if (rnd < prob)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Walks a slash-separated path. For example, "a/b/c" enters key a, then b, and returns c's
	/// value. Each intermediate value must be a Dictionary&lt;string, object&gt;; a missing key or
	/// another type yields null.
	/// </summary>
	public static object FindDictionaryValueNested(System.Collections.IDictionary response, string keyPath, bool bLogSilence = false)
	{
		object result = null;

		if (response == null || keyPath == null)
		{
			return result;
		}

		var currentLevel = response;
		var keys = keyPath.Split('/');
		for (int i = 0; i < keys.Length - 1; ++i)
		{
			if (currentLevel.Contains(keys[i]) == false)
			{
				return result;
			}

			currentLevel = currentLevel[keys[i]] as Dictionary<string, object>;
			if (currentLevel == null)
			{
				return result;
			}
		}

		var lastKey = keys[keys.Length - 1];
		if (currentLevel.Contains(lastKey) == false)
		{
			return result;
		}

		return currentLevel[lastKey];
	}

	/// <summary>
	/// Calls are compiled out entirely unless UNITY_EDITOR is defined. IsChildOf also matches
	/// parent itself and deeper descendants.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DestroyEditorOnlyInChildren(Transform parent)
	{
		GameObject[] taggedGameObjects = GameObject.FindGameObjectsWithTag("EditorOnly");
		GameObject[] children = 
			System.Array.FindAll(taggedGameObjects, go => go.transform.IsChildOf (parent));
		
		for (int i = 0; i < children.Length; i++)
		{
			GameObject.Destroy(children[i]);
		}
	}

	/// <summary>
	/// Write-only stream that appends into fixed-size byte chunks so the growing output is never
	/// copied into a bigger buffer. Position reports bytes written, and seeking, setting length and
	/// reading have no effect.
	/// </summary>
	private class GZipWriteMemStream : Stream
	{
		private long m_WriteSize;
		private byte[] m_Buff;
		private int m_Cur;
		private int m_SizeLine;
		private List<byte[]> m_Data = new List<byte[]>();

		public GZipWriteMemStream(int szLine = 4096)
		{
			if (szLine < 4096)
			{
				m_SizeLine = 4096;
			}
			else
			{
				m_SizeLine = szLine;
			}
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }

		public override long Length { get { return m_WriteSize; } }

		public override long Position
		{
			get { return m_WriteSize; }
			set { }
		}

		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { return -1; }
		public override long Seek(long offset, System.IO.SeekOrigin origin) { return 0; }
		public override void SetLength(long value) { }

		/// <summary>
		/// Copies the input across chunks, starting a new chunk whenever the current one fills.
		/// m_WriteSize counts every byte written, which GetBytes uses to size its result.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			m_WriteSize += count;
			int rcount = count;
			while (rcount != 0)
			{
				if (m_Buff == null)
				{
					m_Buff = new byte[m_SizeLine];
					m_Cur = 0;
					m_Data.Add(m_Buff);
				}

				int rc = m_Buff.Length - m_Cur;
				int copysize = (rc > rcount) ? rcount : rc;

				System.Array.Copy(buffer, offset + (count-rcount), m_Buff, m_Cur, copysize);
				m_Cur += copysize;
				rcount -= copysize;

				if (m_Cur == m_Buff.Length)
				{
					m_Buff = null;
					m_Cur = 0;
				}
			}
		}

		/// <summary>
		/// Concatenates all chunks. Only the last chunk is partly filled, so just m_WriteSize minus
		/// the bytes already copied is taken from it.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] dst = new byte[m_WriteSize];
			long pos = 0;
			for (int i = 0; i < m_Data.Count; ++i)
			{
				if (i + 1 == m_Data.Count)
				{
					long size = m_WriteSize - pos;
					System.Array.Copy(m_Data[i], 0, dst, pos, size);
					pos += size;
				}
				else
				{
					System.Array.Copy(m_Data[i], 0, dst, pos, m_Data[i].Length);
					pos += m_Data[i].Length;
				}
			}
			return dst;
		}

		public long writeSize { get { return m_WriteSize; } }
	}

	/// <summary>
	/// Next daily boundary at SpeparationHour on server time. At 10:00 it returns tomorrow at
	/// 03:00; at 02:00 it returns today at 03:00. Exactly 03:00 returns that same moment.
	/// </summary>
	public static DateTime NextSeparationDate()
	{
		var today = ServerTime.GetDateTime;

		var todayHourDate = new DateTime(today.Year, today.Month, today.Day, SpeparationHour, 0, 0);
		if (todayHourDate < today)
		{
			today = todayHourDate + new System.TimeSpan(1, 0, 0, 0);
		}
		else
		{
			today = todayHourDate;
		}

		return today;
	}

	/// <summary>
	/// Midnight on the first of the current month, or the first of the next month once server time
	/// has passed it.
	/// </summary>
	public static DateTime NextSeparationMonth()
	{
		var now = ServerTime.GetDateTime;
		var minDate = new DateTime(now.Year, now.Month, 1);

		if (minDate < now)
		{
			now = minDate.AddMonths(1);
		}
		else
		{
			now = minDate;
		}

		return now;
	}

	/// <summary>
	/// Times at or after the fixed border in the code are treated as having no end.
	/// </summary>
	public static bool IsIndefinite(DateTime _time)
	{
		DateTime border = new DateTime(2100, 1, 1, 0, 0, 0);
		return _time >= border;
	}

	/// <summary>
	/// The trailing slash makes a relative path resolve under the webview base instead of replacing
	/// its last segment. If TryCreate fails, result is null.
	/// </summary>
	public static Uri CombineUri(string rel_path)
	{
		Uri result;
		Uri baseUri = new Uri(ResponseCacheBase<ServerURLCache>.Instance.Get().webview + "/");
		Uri.TryCreate(baseUri, rel_path, out result);
		return result;
	}

	public static Uri CombineUriFromStringTable(string label)
	{
		return Utils.CombineUri(Master.StringAccessor.Get(label));
	}

	/// <summary>
	/// A string-table value containing "://" is used as an absolute URI; otherwise it is resolved
	/// against the webview base.
	/// </summary>
	public static Uri CombineUriFromStringTableAbsSup(string label)
	{
		string url = Master.StringAccessor.Get(label);
		if (url.IndexOf("://") < 0)
		{
			return Utils.CombineUri(Master.StringAccessor.Get(label));
		}

		return new Uri(url);
	}

	public static Uri GetInterruptTutorialUri(QmaEnums.TutorialInterruptType _type)
	{
		return Utils.CombineUri("tutorial/interrupt.php?id=" + (int)_type);
	}

	public static Uri GetContactAccountUri()
	{
		var player_id = QmaAccountFile.GetInstance().player_id;
		// Adds the player_id query only when the account file holds a non-empty id.
		var path = "support/contact_account_confirm.php" + ((player_id.Length > 0) ? ("?player_id=" + player_id) : string.Empty);
		return Utils.CombineUri(path);
	}

	public static Uri GetContactOtoiawaseUri()
	{
		var player_id = QmaAccountFile.GetInstance().player_id;
		// The support URL is resolved first, and the query is appended to its string form. Passing
		// that absolute string back to CombineUri leaves it absolute.
		var path = Utils.CombineUri(Master.StringAccessor.Get("URL_OPTION_SUPPORT")) + ((player_id.Length > 0) ? ("?player_id=" + player_id) : string.Empty);
		return Utils.CombineUri(path);
	}

	public static string GetQuizSceneName(QmaEnums.QuizType type)
	{
		string resultName = string.Empty;

		switch (type)
		{
			// Any unlisted quiz type falls through to the OX scene.
			default:
			case QmaEnums.QuizType.Ox: resultName = "QuizOX"; break;
			case QmaEnums.QuizType.Yontaku: resultName = "Quiz4taku"; break;
			case QmaEnums.QuizType.Rensou: resultName = "QuizRensou"; break;
			case QmaEnums.QuizType.Narabekae: resultName = "QuizNarabekae"; break;
			case QmaEnums.QuizType.Senmusubi: resultName = "QuizSenmusubi"; break;
			case QmaEnums.QuizType.Slot: resultName = "QuizSlot"; break;
			case QmaEnums.QuizType.Mojipanel: resultName = "QuizMojipanel"; break;
			case QmaEnums.QuizType.Junbanate: resultName = "QuizJunbannate"; break;
			case QmaEnums.QuizType.Choutatou: resultName = "QuizChoutatou2"; break;
		}

		return resultName;
	}

	public static string GetGenreName(QmaEnums.SkillEffectType _type)
	{
		string result = string.Empty;

		string tag = "GENRE_ANIME";
		// Only SkillEffectType.None maps to "GENRE_NONE"; every other value reads "GENRE_ANIME".
		switch (_type)
		{
			case QmaEnums.SkillEffectType.None:
				{
					tag = "GENRE_NONE";
				}
				break;
		}

		result = Master.StringAccessor.Get(tag);

		return result;
	}

	public static string GetGenreNameJp(QmaEnums.QuizGenre _genre)
	{
		return Master.StringAccessor.GetGenreNameJp(_genre);
	}

	public static string GetGenreIconName(QmaEnums.SkillEffectType _type)
	{
		string result = "genre_anime_game";
		switch (_type)
		{
			case QmaEnums.SkillEffectType.None:
				{
					result = "genre_non_genre";
				}
				break;
		}
		return result;
	}

	/// <summary>
	/// ConvertSkillQuizGenreToQuizGenre returns None for every genre, so this overload always
	/// yields "genre_non_genre".
	/// </summary>
	public static string GetGenreIconName(QmaEnums.QuizGenre _genre)
	{
		return GetGenreIconName(ConvertSkillQuizGenreToQuizGenre(_genre));
	}

	public static QmaEnums.SkillEffectType ConvertSkillQuizGenreToQuizGenre(QmaEnums.QuizGenre _genre)
	{
		QmaEnums.SkillEffectType result = QmaEnums.SkillEffectType.None;
		switch (_genre)
		{
			case QmaEnums.QuizGenre.Nongenre:
				{
					result = QmaEnums.SkillEffectType.None;
				}
				break;
		}
		return result;
	}

	public static string GetQuzieTypeIconName(QmaEnums.QuizType _type)
	{
		string result = "quizType_1";
		switch (_type)
		{
			case QmaEnums.QuizType.Ox: result = "quizType_1"; break;
			case QmaEnums.QuizType.Yontaku: result = "quizType_2"; break;
			case QmaEnums.QuizType.Rensou: result = "quizType_3"; break;
			case QmaEnums.QuizType.Narabekae: result = "quizType_4"; break;
			case QmaEnums.QuizType.Junbanate: result = "quizType_10"; break;
			case QmaEnums.QuizType.Senmusubi: result = "quizType_11"; break;
			case QmaEnums.QuizType.Slot: result = "quizType_12"; break;
			case QmaEnums.QuizType.Mojipanel: result = "quizType_14"; break;
			case QmaEnums.QuizType.Choutatou: result = "quizType_18"; break;
			default: break;
		}
		return result;
	}

	public static string GetFragmentsBonusName(QmaEnums.LevelBonusType _bonus)
	{
		string result = string.Empty;

		string tag = "WORD_HP_JP";
		// Unlisted bonus types keep the "WORD_HP_JP" default.
		switch (_bonus)
		{
			case QmaEnums.LevelBonusType.UpHp:
				{
					tag = "WORD_HP_JP";
				}
				break;
			case QmaEnums.LevelBonusType.UpAtk:
				{
					tag = "WORD_ATK_JP";
				}
				break;
			case QmaEnums.LevelBonusType.UpDef:
				{
					tag = "WORD_DEF_JP";
				}
				break;
			case QmaEnums.LevelBonusType.UpMnd:
				{
					tag = "WORD_MIN_JP";
				}
				break;
			case QmaEnums.LevelBonusType.UpTec:
				{
					tag = "WORD_TEC_JP";
				}
				break;
			case QmaEnums.LevelBonusType.AddSkill:
				{
					tag = "FRAGMENTS_CATEGORY_TO_NAME_SKILL";
				}
				break;
			case QmaEnums.LevelBonusType.SkillLevelUp:
				{
					tag = "WORD_LV_JP";
				}
				break;
		}

		result = Master.StringAccessor.Get(tag);

		return result;
	}

	public static string GetWeaponAttributeName(QmaEnums.Emblem _attribute)
	{
		return Master.StringAccessor.GetEmblemName(_attribute);
	}

	/// <summary>
	/// Projects through the canvas's world camera. An overlay canvas has no camera, and Unity then
	/// returns the world position's x and y unchanged.
	/// </summary>
	public static Vector2 UiPositionToScreenPosition(Canvas canvas, RectTransform rt)
	{
		return UnityEngine.RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, rt.position);
	}

	public static Vector2 UiPositionToScreenPosition(Canvas canvas, Vector3 worldPos)
	{
		return UnityEngine.RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldPos);
	}

	public static void PlayTapVoice(QmaEnums.CharaId _charaId)
	{
		string[] voices = new string[] { "ACT_001", "ACT_002", "ACT_003", "ACT_004", "ACT_005", "ACT_006", "ACT_007", "ACT_008" };
		// The integer Range excludes its maximum, so the index runs 0 to 7 across the eight voice
		// ids.
		int index = UnityEngine.Random.Range(0, voices.Length);
		SoundPlayer.PlayVoice((SoundPlayer.CharaId)_charaId, voices[index]);
	}

	// ローテーション時限ショップ
	public static void SetLockedButton(Button button, string message)
	{
		// Disables the button. A null or empty message leaves it locked with no feedback.
		button.interactable = false;

		if (message == null || message == string.Empty)
			return;

		var eventTrigger = button.gameObject.GetComponent<EventTrigger>();
		if (eventTrigger == null)
		{
			eventTrigger = button.gameObject.AddComponent<EventTrigger>();
		}

		// The EventTrigger still fires on a non-interactable button, so pressing it plays a sound
		// and shows the message dialog. Each call adds another entry to the same trigger.
		EventTrigger.Entry rotationEntry = new EventTrigger.Entry();
		rotationEntry.eventID = EventTriggerType.PointerDown;
		rotationEntry.callback.AddListener((evtData) =>
		{
			SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

			Dialog dialog = DialogManager.Instance.Create();
			dialog.SetMessage(message);
			dialog.AddButtonSetOK(null);
		});
		eventTrigger.triggers.Add(rotationEntry);
	}

	/// <summary>
	/// Re-enables the button and removes the whole EventTrigger component, including any entries
	/// not added by SetLockedButton.
	/// </summary>
	public static void SetLockedButtonUnlock(Button button)
	{
		button.interactable = true;

		var EventTriggerGo = button.gameObject.GetComponent<EventTrigger>();
		if (EventTriggerGo != null)
		{
			GameObject.DestroyImmediate(EventTriggerGo);
		}
	}

	/// <summary>
	/// Same color on all four corners, with the gradient enabled so it overrides the vertex color.
	/// </summary>
	public static void SetTmpColorByVertexGradient(ref TMPro.TextMeshProUGUI tmpro, Color color)
	{
		TMPro.VertexGradient vertexColor;
		vertexColor = new TMPro.VertexGradient();
		vertexColor.bottomLeft = color;
		vertexColor.bottomRight = color;
		vertexColor.topLeft = color;
		vertexColor.topRight = color;

		tmpro.colorGradient = vertexColor;
		tmpro.enableVertexGradient = true;
	}

	/// <summary>
	/// Steps run in order: clear the account and settings files, refresh the account through the
	/// request singleton, delete saved battle-resume data, then clear dialog state.
	/// </summary>
	public static void DeleteAccount()
	{
		// accounts.datの削除
		QmaAccountFile.GetInstance().Clear();

		// setting.datの削除
		QmaSettingFile.GetInstance().Clear();

		// app_config.datの書き込み
		SingletonBehaviour<QmaRequest>.Instance.RefreshAccount();

		BattleResumeData.RemvoeFile();

		// 各種ダイアログデータの初期化
		OpenDialogData.Instance.Clear(true);
	}

	/// <summary>
	/// リッチテキストで不正なタグを残すようにする
	/// 不正なときはエラーになり動かなくなる
	/// </summary>
	/// <param name="str">文字列</param>
	public static string SanitizingRitchText(string str)
	{
		// Appends "<b></b>" after every '<' and then after every backslash. For example, "a<c>"
		// becomes "a<<b></b>c>". The second pass splits the first pass's output, and the inserted
		// tag contains no backslash, so it is not expanded again.
		StringBuilder buider = new StringBuilder();

		string insertTag = "<b></b>";

		// <を先にbに置き換え
		var tags = str.Split('<');
		for (int j = 0; j < tags.Length; j++)
		{
			buider.Append(tags[j]);
			if (j + 1 < tags.Length)
			{
				buider.Append("<");
				buider.Append(insertTag);
			}
		}

		// 最後に\nなどをbに置き換え
		tags = buider.ToString().Split('\\');
		buider = new StringBuilder();
		for (int k = 0; k < tags.Length; k++)
		{
			buider.Append(tags[k]);
			if (k + 1 < tags.Length)
			{
				buider.Append("\\");
				buider.Append(insertTag);
			}
		}

		return buider.ToString();
	}

	/// <summary>
	/// Sanitizes only when the Text component parses rich text; otherwise the string is set as-is.
	/// </summary>
	public static void SetTextSanitizingRitchText(Text text, string str)
	{
		if (text.supportRichText)
		{
			text.text = Utils.SanitizingRitchText(str);
		}
		else
		{
			text.text = str;
		}
	}

	public static void SetTextSanitizingRitchText(TMPro.TMP_Text text, string str)
	{
		if (text.richText)
		{
			text.text = SanitizingRitchText(str);
		}
		else
		{
			text.text = str;
		}
	}

	/// <summary>
	/// Hour of day used by NextSeparationDate as the daily boundary.
	/// </summary>
	private static int SpeparationHour = 3;

	/// <summary>
	/// QMASePlayObjectを再設定する。
	/// </summary>
	/// <param name="obj">GameObject</param>
	public static void ReSettingQMASePlayObject(GameObject obj)
	{
		// Objects without the component are left untouched.
		QMASePlayObject qmaSePlayObject = obj.GetComponent<QMASePlayObject>();
		if (qmaSePlayObject == null)
			return;

		// 再設定
		qmaSePlayObject.SettingEvents();
	}

	// 装備スロットの解放されるレベルを取得します
	// _charaId キャラID
	// _slotIndex 解放状態を知りたいスロット番号
	public static uint GetSlotOpenLevel(QmaEnums.CharaId _charaId, int _slotIndex)
	{
		// 解放されるレベル 何もなければ初期値の1を
		uint releaseLevel = 1;

		// キャラのフラグメントスロット情報を取得
		List<QmaTableTypes.CharacterSkillDetail> skillDetail =
			Master.CharacterSkillAccessor.Find(_charaId, QmaEnums.LevelBonusType.FragmentsSlot);

		// レベルの低い順に並べる
		skillDetail.Sort((_lhs, _rhs) => 
		{
			if (_lhs.level < _rhs.level)
			{
				return -1;
			}
			return 1;
		});

		// 界解放しているスロット情報
		// スロット1は初期スロットのため 2or3の値を
		if (_slotIndex == 2)
		{
			// Entries sorted by level put the earliest slot unlock first. Slot 2 uses the first
			// entry, and slot 3 or above uses the second, so the character needs at least that
			// many FragmentsSlot entries. Slots below 2 keep level 1.
			releaseLevel = skillDetail[0].level;
		}
		else if (_slotIndex >= 3)
		{
			releaseLevel = skillDetail[1].level;
		}

		return releaseLevel;
	}
}
