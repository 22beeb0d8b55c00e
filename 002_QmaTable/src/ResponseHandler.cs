/*
 * Gathers each received chunk into one memory stream, which is read back whole as bytes or as
 * UTF-8 text.
 */
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// 受信データをメモリに溜めるダウンロードハンドラ
/// </summary>
public class ResponseHandler : DownloadHandlerScript
{
	private MemoryStream stream = new MemoryStream();

	public ResponseHandler(byte[] _buffer) : base(_buffer)
	{
	}

	protected override bool ReceiveData(byte[] _data, int _dataLength)
	{
		// Returning false for a null or empty chunk tells Unity to abort the download.
		if (_data == null || _dataLength < 1)
		{
			return false;
		}
		stream.Write(_data, 0, _dataLength);
		return true;
	}

	protected override byte[] GetData()
	{
		return stream.ToArray();
	}

	protected override string GetText()
	{
		return System.Text.Encoding.UTF8.GetString(stream.ToArray());
	}

	public void Close()
	{
		stream.Close();
	}
}
