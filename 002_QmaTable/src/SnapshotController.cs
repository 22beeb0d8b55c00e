/*
 * Turns avatar appearance requests into sprites one request at a time, caching the rendered PNGs
 * on disk. The Request overloads queue a RequestInfo. Update starts the updateRequest coroutine
 * for the next one only while endFlg shows nothing is running, and done resets that flag and hands
 * the sprite to the caller's callback. updateRequest first looks for a cached PNG named from the
 * character's gender name, equipment ids and shot type. On a miss it loads a temporary avatar
 * unit, has the snapshot component render it, saves both angles and builds the sprite from the
 * requested one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class SnapshotController : SingletonBehaviour<SnapshotController>
{
    /// <summary>
    /// updateRequest uses this without a null check whenever a render is needed.
    /// </summary>
    [SerializeField] private QmaAvatarSnapshot snapshot = null;

    /// <summary>
    /// IsError is set only after a fresh render, to true when either PNG failed to save, and it is
    /// not passed to the callback.
    /// </summary>
    private class RequestInfo
    {
        public QmaEnums.CharaId CharaId = QmaEnums.CharaId.Invalid;
        public bool IsError = false;
        public EquipSet EquipSet;
        public ShotType Type;
        public EndCallback Callback;
        public object UserData;
    }

    private Queue<RequestInfo> requestQueue = null;

    /// <summary>
    /// True while no request is running. Update clears it before starting a coroutine and done sets
    /// it back, which keeps requests strictly one at a time.
    /// </summary>
    private bool endFlg = true;

    public enum ShotType
    {
        AllAngle,
        BustAngle,
    }

    public delegate void EndCallback(Sprite _snapShot, object _userData);

    //初期化
    protected override void initialize()
    {
        base.initialize();
        // The queue is created here, so Request works only after initialization.
        this.requestQueue = new Queue<RequestInfo>();

        this.endFlg = true;
    }

    public void Request(QmaCharacterInstanceData _charaData, ShotType _type, EndCallback _callback, object _userData)
    {
        this.Request(
            _charaData.CharaId,
            _charaData.EquipSet,
            _type,
            _callback,
            _userData);
    }

    /// <summary>
    /// Only enqueues; the work starts on a later Update, so the callback may fire several frames
    /// after this call.
    /// </summary>
    public void Request(QmaEnums.CharaId _charaId, EquipSet _equipSet, ShotType _type, EndCallback _callback, object _userData)
    {
        var reqInfo = new RequestInfo();
        reqInfo.CharaId =               _charaId;
        reqInfo.EquipSet =              _equipSet;

        reqInfo.Type =                  _type;
        reqInfo.Callback =              _callback;
        reqInfo.UserData =              _userData;
        reqInfo.IsError =               false;
        this.requestQueue.Enqueue(reqInfo);
    }

    public static void CleanFile()
    {
        // getSavePath creates the folder if it is missing, so this check normally passes; only
        // files are deleted, and subfolders stay.
        string dir = getSavePath();
        if(Directory.Exists(dir))
        {
            var files = Directory.GetFiles(dir);
            for(int i = 0; i < files.Length; ++i)
            {
                File.Delete(files[i]);
            }
        }
    }

    void done(
        RequestInfo _info,
        Sprite _sprite)
    {
        // Set before invoking the callback, so the next queued request can start on the next
        // Update.
        this.endFlg = true;

        // Skips the callback when its target equals null, which keeps calls away from a destroyed
        // Unity object.
        if (_info.Callback != null && (_info.Callback.Target.Equals(null) == false))
        {
            _info.Callback(
                _sprite,
                _info.UserData
                );
        }
    }

    static string getFileName(
        QmaEnums.CharaId _charaId,
        EquipSet _equipSet,
        ShotType _type)
    {
        string retStr = string.Empty;

        // The shot type is the last part: AllAngle adds _0 and BustAngle adds _1, so the two shots
        // of one outfit get different names, and any change to an equipment id gives a different
        // key.
        retStr = CharaData.Get(_charaId).GenderIdName
                + "_" + _equipSet.EquipWeaponId
                + "_" + _equipSet.BodyAcId
                + "_" + _equipSet.HeadAcId
                + "_" + _equipSet.FaceId
                + "_" + _equipSet.AvtAcc1AcId
                + "_" + _equipSet.AvtAcc2AcId
                + "_" + (int)_type;
        // The joined key goes through Utils.MakeHashName before it is used as the file name.
        retStr = Utils.MakeHashName(retStr);

        return retStr;
    }

    static string getSavePath()
    {
        string p = Path.Combine(
            Application.temporaryCachePath,
            "snapshot"
            );
        if (Directory.Exists(p) == false)
        {
            Directory.CreateDirectory(p);
        }
        return p;
    }

    static string getFilePath(
        QmaEnums.CharaId _charaId,
        EquipSet _equipSet,
        ShotType _type)
    {
        string p = getSavePath();
        return p + "/" + getFileName(_charaId, _equipSet, _type) + ".png";
    }

    static bool existsFile(
        QmaEnums.CharaId _charaId,
        EquipSet _equipSet,
        ShotType _type)
    {
        string p = getFilePath(_charaId, _equipSet, _type);
        bool ret = File.Exists(p);
        return ret;
    }

    static Sprite getSprite(byte[] _png)
    {
        Sprite retObj = null;
        Texture2D readTex = null;

        // LoadImage replaces the 0x0 size with the PNG's size. The sprite covers the whole
        // texture, pivots at its centre and uses 100 pixels per unit.
        readTex = new Texture2D(0, 0, TextureFormat.ATC_RGBA8, false);
        readTex.LoadImage(_png);
        readTex.filterMode = FilterMode.Point;
        retObj = Sprite.Create(
            readTex,
            new Rect(0.0f, 0.0f,readTex.width, readTex.height),
            Vector2.one * 0.5f,
            100.0f);

        return retObj;
    }

    static bool saveBinary(string _path, byte[] bytes)
    {
        bool result = false;
        FileStream fs = null;
        BinaryWriter bw = null;

        try
        {
            // OpenOrCreate followed by SetLength(0) truncates any older file of the same name
            // before writing.
            fs = new FileStream(_path, FileMode.OpenOrCreate);
            fs.SetLength(0);
            bw = new BinaryWriter(fs);
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(bytes);
            // Reached only if the write did not throw. The three caught errors leave this false,
            // and other exceptions propagate.
            result = true;
        }
        catch (FileNotFoundException) { }
        catch (DirectoryNotFoundException) { }
        catch (System.IO.IsolatedStorage.IsolatedStorageException) { }

        if (bw != null)
        {
            bw.Close();
            bw = null;
        }
        if (fs != null)
        {
            fs.Close();
            fs = null;
        }
        return result;
    }

    IEnumerator updateRequest(RequestInfo _info)
    {
        // The cache check covers only the requested angle.
        if (existsFile(_info.CharaId, _info.EquipSet, _info.Type))
        {
            var b = File.ReadAllBytes(getFilePath(_info.CharaId, _info.EquipSet, _info.Type));
            var sprite = getSprite(b);
            done(_info, sprite);
            _info = null;
            yield break;
        }
        // On a miss, a temporary unit is built and rendered, then destroyed once its PNGs are
        // read.
        var unitObj = new GameObject("UnitRoot");
        var unit = unitObj.AddComponent<QmaAvatarGameUnit>();

        var parm = unit.LoadWithGameSettingAsync(_info.CharaId, _info.EquipSet, false, CharaVoiceController.LoadType.Menu);

        // 作成したユニットを強制的にこのシーンへ移動させる
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(unitObj, this.gameObject.scene);

        while (parm.state != QmaAvatarUnit.AsyncState.Finish)
        {
            yield return null;
        }

        snapshot.MakeSnapshot(unit);

        while (snapshot.isRunning)
        {
            yield return null;
        }

        var allAngleByte = snapshot.GetPngAllAngle();
        var bustAngleByte = snapshot.GetPngBustAngle();

        Destroy(unitObj);

        // Both angles are saved on every render, so a later request for the other angle hits the
        // cache.
        var allAnglePath = getFilePath(_info.CharaId, _info.EquipSet, ShotType.AllAngle);
        var bustAnglePath = getFilePath(_info.CharaId, _info.EquipSet, ShotType.BustAngle);
        // saveBinary returns true on success, so despite their names these hold success, and
        // IsError becomes true when either save failed.
        var allAngleError = saveBinary(allAnglePath, allAngleByte);
        var bustAngleError = saveBinary(bustAnglePath, bustAngleByte);

        // 2つのモードを保存できたらエラーではない
        _info.IsError = !allAngleError || !bustAngleError;
        
        Sprite sp = null;
        byte[] spBytes = null;
        // The sprite is built from the in-memory bytes, so it is returned even when saving failed.
        if(_info.Type == ShotType.AllAngle)
        {
            spBytes = allAngleByte;
        }
        else
        {
            spBytes = bustAngleByte;
        }
        sp = getSprite(spBytes);

        done(_info, sp);
        _info = null;
    }

    void Update()
    {
        if (this.requestQueue.Count <= 0) { return; }
        if (this.endFlg==false) { return; }
        this.endFlg = false;

        // Dequeue happens only when nothing is running, so requests finish in the order they were
        // queued.
        this.StartCoroutine("updateRequest", this.requestQueue.Dequeue());
    }
}
