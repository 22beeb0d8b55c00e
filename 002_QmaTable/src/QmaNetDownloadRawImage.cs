/*
 * Loads a remote image as a Sprite. The file is cached under the 'image' directory of the
 * temporary cache folder, and one loader per URL is cached in memory. Construction either decodes
 * an existing cached file or starts a file download. The caller then polls IsFinish, which decodes
 * the finished file, deletes files that fail to decode and schedules retries after a countdown of
 * calls. GetSprite returns the decoded sprite, which is set to null when the retries run out.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class QmaNetDownloadRawImage {

	/// <summary>
	/// ダウンロード待機時間
	/// </summary>
	static private int WaitDownloadCount = 150;
	
	/// <summary>
	/// リトライ回数
	/// </summary>
	static private int RetryCount = 20;

	/// <summary>
	/// キャッシュパス
	/// </summary>
	static private string Dir = Path.Combine(Application.temporaryCachePath, "image");

	/// <summary>
	/// キャッシュリスト。
	/// ※更新が入る度に増えていくので、メモリリークするかも・・・
	/// </summary>
	static private Dictionary<string, QmaNetDownloadRawImage> cache = new Dictionary<string, QmaNetDownloadRawImage>();

	/// <summary>
	/// ファイル郡キャッシュクリーム
	/// </summary>
	static public void CleanFile() { cleanFile(Dir); }

	/// <summary>
	/// ファイル削除
	/// </summary>
	static private void cleanFile(string _path)
	{
		// Removes the tree bottom-up. Files go first, with their attributes reset to Normal so
		// that read-only files can be deleted; then each subdirectory is removed recursively, then
		// the now-empty directory itself. A missing directory is ignored.
		if (!Directory.Exists(_path)) { return; }

		foreach(string f in Directory.GetFiles(_path))
		{
			File.SetAttributes(f, FileAttributes.Normal);
			File.Delete(f);
		}

		string[] dir = Directory.GetDirectories(_path);
		for(int i = 0; i < dir.Length; i++)
			cleanFile(dir[i]);

		Directory.Delete(_path);
	}

	/// <summary>
	/// キャッシュクリア(メモリ情報)
	/// </summary>
	static public void CleanCache()
	{
		// Only forgets the in-memory loaders. Files on disk stay, so the next Create for a URL
		// decodes its cached file again.
		cache.Clear();
	}

	// ========================================================================
	//    変数
	// ========================================================================
	private QmaNetDownloadFile downloadFile = null; // 画像ダウンロード用クラス
	private string uri = string.Empty;
	private string dstDir = string.Empty;
	private string saveName = string.Empty;
	private Sprite spriteData = null;
	private bool waitFlg = false;
	/// <summary>
	/// Counts IsFinish calls, not time, before a retry starts.
	/// </summary>
	private int waitCount = 0;
	private bool isFinish = false;

	private bool isError = false;

	private int retryCount = 0;

	// ========================================================================
	//    関数
	// ========================================================================

	private QmaNetDownloadRawImage(string _uri, string _dstDir, string _saveName)
	{
		uri = _uri;
		dstDir = _dstDir;
		saveName = _saveName;
		retryCount = 0;

		string dstPath = Path.Combine(dstDir, saveName);

		// A save name that resolves outside the cache folder, such as '../x.png', marks the loader
		// failed and finished without touching the disk.
		if (!isUnderDir(dstDir, dstPath))
		{
			isError = true;
			isFinish = true;
			return;
		}

		// A cached file that decodes is used directly; one that does not is deleted and fetched
		// again.
		if (File.Exists(dstPath))
		{
			byte[] imgDate = File.ReadAllBytes(dstPath);
			var isOK = getSpriteData(imgDate, ref spriteData);
			if (isOK)
			{
				isFinish = true;
			}
			else
			{
				// ディレクトリチェック
				string fileDir = Path.GetDirectoryName(dstPath);
				if (!Directory.Exists(fileDir))
				{
					Directory.CreateDirectory(fileDir);
				}
				// Deleting first lets the append-mode file download start from an empty file
				// rather than after the undecodable bytes.
				File.Delete(dstPath);
				downloadFile = QmaNetDownloadFile.Create(uri, QmaNet.GetProxy(), dstDir, saveName, false);
			}
		}
		else
		{
			// ディレクトリチェック
			string fileDir = Path.GetDirectoryName(dstPath);
			if (!Directory.Exists(fileDir))
			{
				Directory.CreateDirectory(fileDir);
			}
			downloadFile = QmaNetDownloadFile.Create(uri, QmaNet.GetProxy(), dstDir, saveName, false);
		}
	}

	/// <summary>
	/// パスがディレクトリ配下にあるか
	/// </summary>
	static private bool isUnderDir(string _dir, string _path)
	{
		// The trailing separator keeps a sibling such as 'image2' from matching the root 'image'.
		string root = Path.GetFullPath(_dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Path.GetFullPath(_path).StartsWith(root, StringComparison.Ordinal);
	}

	/// <summary>
	/// 生成
	/// </summary>
	/// <param name="_basePath">ダウンロードパス</param>
	/// <param name="_filePath">ファイルパス</param>
	static public QmaNetDownloadRawImage CreatePath(string _basePath, string _filePath)
	{
		// The base path and file path are joined as they are, and the file path also serves as the
		// save name.
		return Create(_basePath + _filePath, _filePath);
	}

	/// <summary>
	/// 生成
	/// </summary>
	/// <param name="_url">URL</param>
	/// <param name="_saveName">ファイル名</param>
	static public QmaNetDownloadRawImage Create(string _url, string _saveName)
	{
		if (!Directory.Exists(Dir)) { Directory.CreateDirectory(Dir); }

		// A leading '/' is removed so that Path.Combine does not treat the name as rooted and drop
		// the cache folder.
		if (_saveName.StartsWith("/"))
			_saveName = _saveName.Remove(0,1);

		QmaNetDownloadRawImage res = null;
		// Loaders are keyed by URL only, so a repeated URL returns the existing loader even if the
		// save name differs. Entries are removed only by CleanCache.
		if (cache.ContainsKey(_url))
		{
			res = cache[_url];
		}
		else
		{
			res = new QmaNetDownloadRawImage(_url, Dir, _saveName);

			cache.Add(_url, res);
		}

		return res;
	}

	/// <summary>
	/// イメージセット
	/// </summary>
	/// <param name="_raw">生データ</param>
	/// <param name="_sprite">スプライトデータ格納先</param>
	private bool getSpriteData(byte[] _raw, ref Sprite _sprite)
	{
		bool isOK = false;
		// データ変更
		Texture2D texture2D = null;
		// LoadImage replaces the 0x0 size with the image's own size. The filter mode is set after
		// loading, and the sprite covers the whole texture with a centred pivot.
		texture2D = new Texture2D(0, 0, TextureFormat.RGBA32, false);
		isOK = ImageConversion.LoadImage(texture2D, _raw);
		texture2D.filterMode = FilterMode.Bilinear;
		_sprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), Vector2.one * 0.5f);
		// Images of 8x8 pixels or smaller are rejected even when LoadImage reports success.
		if (_sprite.rect.width <= 8 && _sprite.rect.height <= 8){ isOK = false; }
		return isOK;
	}



	/// <summary>
	/// 完了状態の取得
	/// </summary>
	public bool IsFinish()
	{
		bool isFinish = false;
		// While waiting, each call counts down. Once more than RetryCount retries have run, the
		// loader gives up with a null sprite and reports finished on every later call. Otherwise a
		// new download starts when the count reaches zero. With 150 and 20, a failing image is
		// tried 22 times in all, with 150 calls between attempts.
		if (waitFlg)
		{
			waitCount--;
			if (retryCount > RetryCount)
			{
				spriteData = null;
				isFinish = true;
				return isFinish;
			}
			else if (waitCount <= 0)
			{
				downloadFile = QmaNetDownloadFile.Create(uri, QmaNet.GetProxy(), dstDir, saveName, false);
				waitFlg = false;
				retryCount++;
			}
			return isFinish;
		}
		
		if (downloadFile != null)
		{
			bool isFinishDownload = downloadFile.IsFinish();
			bool isErrorDownload = downloadFile.IsError();

			if (isFinishDownload)
			{
				if (isErrorDownload)
				{
					// A failed download waits WaitDownloadCount calls before it is retried.
					waitCount = WaitDownloadCount;
					waitFlg = true;
				}
				else
				{
					string dstPath = Path.Combine(dstDir, saveName);
					byte[] imgDate = File.ReadAllBytes(dstPath);
					var isOK = getSpriteData(imgDate, ref spriteData);

					if (isOK)
					{
						isFinish = true;
					}
					else
					{
						// The bad file is deleted so that the retry's append-mode download starts
						// from empty.
						File.Delete(dstPath);
						waitCount = WaitDownloadCount;
						waitFlg = true;
					}
				}
			}
		}
		else
		{
			// With no download, the constructor has already settled the result: either a decoded
			// cached file or a path outside the cache folder.
			isFinish = this.isFinish;
		}

		return isFinish;
	}

	/// <summary>
	/// エラー状態の確認
	/// </summary>
	public bool IsError()
	{
		bool isError = false;
		if (downloadFile != null)
		{
			// While a download exists, its error state is reported, so between retries this
			// reflects the last attempt.
			isError = downloadFile.IsError();
		}
		else
		{
			isError = this.isError;
		}

		return isError;
	}

	/// <summary>
	/// 格納データ取得
	/// </summary>
	public Sprite GetSprite()
	{
		return spriteData;
	}
}
