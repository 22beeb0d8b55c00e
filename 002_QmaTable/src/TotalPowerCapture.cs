/*
 * Process-wide holder of the last reported power value, created lazily on first access to
 * Instance.
 */
using UnityEngine;

public class TotalPowerCapture
{
    private static TotalPowerCapture instance = null;
    private uint power;

    public static TotalPowerCapture Instance
    {
        get
        {
            return init();
        }
    }

    private static TotalPowerCapture init()
    {
        if (instance == null)
        {
            instance = new TotalPowerCapture();
            instance.initialize();
        }

        return instance;
    }

    private void initialize()
    {
        power = 0;
    }

    /// <summary>
    /// Only changes are forwarded, and nothing is requested while the stored value is 0. For
    /// example, 0→500 is just stored, while 500→520 requests 500 to 520.
    /// </summary>
    public void Regist(uint _power)
    {
        if(power == _power){ return; }
        if(power > 0){
            if (SingletonBehaviour<TotalPower>.Instance != null)
            {
                SingletonBehaviour<TotalPower>.Instance.Request(power, _power);
            }
        }
        power = _power;
    }
}
