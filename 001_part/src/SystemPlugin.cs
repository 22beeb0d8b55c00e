/*
 * Reads device and memory information for Unity code from static Java members, mostly on one
 * plugin class and, for the model name, on android.os.Build. Each getter creates a Java class
 * handle inside using, makes one call and returns its result. The class keeps no state, so its
 * getters can be called in any order.
 */
using UnityEngine;

public class SystemPlugin
{
    private const string pluginName = "com.garvetra.sys.Plugin";	// nativeŠÖ”Š—ªŽ×

	// SystemPlugin
    private static SystemPlugin _instance;
    
	public SystemPlugin()
	{
	}
	
	// SystemPlugin
    public static SystemPlugin Instance
	{
		get
		{
			if (_instance == null)
				_instance = new SystemPlugin();
			return _instance;
		}
	}
	
    // ƒfƒoƒCƒXID‚ÌŽæ“¾
	public string GetDeviceHash()
	{
		// The empty-string start value is replaced by the Java result. If the Java call throws,
		// the exception leaves the method and nothing is returned.
		string cookie = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
    		cookie = cls.CallStatic<string>("GetDeviceHash");
		}
        return cookie;
	}

    // ’n“ïŽw’èŽæ“¾
	public string GetLocale()
	{
		string locale = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
    		locale = cls.CallStatic<string>("GetLocale");
		}
		
        return locale;
	}

    // ŒŸõŽæ“¾
	public string GetLanguage()
	{
		string language = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
    		language = cls.CallStatic<string>("GetLanguage");
		}

        return language;
	}
	
    // OS ver.Žæ“¾
	public string GetOsVersion()
	{
		string deviceOsVer = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
    		deviceOsVer =cls.CallStatic<string>("GetOsVersion");
		}

		return deviceOsVer;
    }

    // ’[–¼Žæ“¾
	public string GetDeviceName()
	{
		string deviceName = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
			deviceName = cls.CallStatic<string>("GetDeviceName");
		}

		return deviceName;
    }

    // ƒ‚ƒfƒ‹–¼Žæ“¾
	public string GetModelName()
	{
		string modelName = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass("android.os.Build"))
		{
			// MODEL is read as a static field of the platform class rather than through the
			// plugin.
			modelName = cls.GetStatic<string>("MODEL");
		}

		return modelName;
    }
	
    // ƒVƒXƒeƒƒƒƒ‚ƒŠŽg—p—Ê
	public int GetSystemUsedMemory()
	{
		int ret = 0;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
			// Unlike the free and total memory getters, used memory is returned as a signed int.
			ret = cls.CallStatic<int>("GetSystemUsedMemory");
		}

		return ret;
    }
	
	public uint GetSystemFreeMemory() {
                uint ret = 0;
                using (AndroidJavaClass cls = new AndroidJavaClass (pluginName))
                {
                        // The Java method is called as returning int, and the value is then cast
                        // to uint. The C# return type therefore differs from the type read on the
                        // Java side.
                        ret = (uint)cls.CallStatic<int>("GetSystemFreeMemory");
                }

                return ret;
    }
	
    public uint GetSystemTotalMemory() {
                uint ret = 0;
                using (AndroidJavaClass cls = new AndroidJavaClass (pluginName))
                {
                        // Uses the same int-to-uint conversion as GetSystemFreeMemory.
                        ret = (uint)cls.CallStatic<int>("GetSystemTotalMemory");
                }

                return ret;
    }
	
    // ƒAƒvƒŠƒƒ‚ƒŠŽg—p—Ê
	public int GetAppUsedMemory()
	{
		int ret = 0;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
			ret = cls.CallStatic<int>("GetAppUsedMemory");
		}

		return ret;
    }
	
	public int GetAppUsedAllMemory() {
                int ret = 0;
                using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
                {
                        // Follows the same one-call pattern as GetAppUsedMemory but uses a
                        // different Java method name. The result stays an int.
                        ret = cls.CallStatic<int>("GetAppUsedAllMemory");
                }

                return ret;
        }
	public int GetAppUsedSharedMemory() {
                int ret = 0;
                using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
                {
                        ret = cls.CallStatic<int>("GetAppUsedSharedMemory");
                }

                return ret;
        }
}
