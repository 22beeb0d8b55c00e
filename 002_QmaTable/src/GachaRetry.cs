/*
 * Fetches the user's gacha retry state from the server in a coroutine and caches it in a private
 * RetryInfo for later reads. updateRetryData must run as a coroutine; on a request error it shows
 * an error dialog and keeps the previously cached data. On success it resets the cache through
 * ClearRetryData, then fills it from the response. GetGachaId reads the cached id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GachaRetry : MonoBehaviour
{
    private class RetryInfo
    {
        public bool isRunning = default(bool);
        public uint gachaId = default(uint);
        public int retryRemainingTimes = default(int);
        public List<uint> result = default(List<uint>);
    }

    private RetryInfo m_retryInfo = new RetryInfo();

    public IEnumerator updateRetryData()
    {
        ResponseCallback responseCallBack = new ResponseCallback();
        GameRequest.Gacha.GetUserRetryData(responseCallBack.Callback, null, responseCallBack.CloseCallback);

        yield return responseCallBack.CoWaitForFinish();

        if (responseCallBack.isError)
        {
            yield return responseCallBack.CoErrorDialog();
            yield break;
        }

        // Clearing only after a successful response also guarantees the result list exists before
        // values are added below.
        ClearRetryData();

        object isRunningValue = Utils.FindDictionaryValueNested(responseCallBack.responseResult, "is_running", true);
        // A missing "is_running" key counts as not running, so the id and result stay at their
        // cleared values.
        m_retryInfo.isRunning = ((isRunningValue != null) ? Convert.ToBoolean(isRunningValue) : false);
        if (m_retryInfo.isRunning == true)
        {
            object gachaId = Utils.FindDictionaryValueNested(responseCallBack.responseResult, "gacha_id", true);
            object retryTimes = Utils.FindDictionaryValueNested(responseCallBack.responseResult, "retry_remaining_times", true);
            object result = Utils.FindDictionaryValueNested(responseCallBack.responseResult, "result", true);
            m_retryInfo.retryRemainingTimes = (retryTimes != null ? Convert.ToInt32(retryTimes) : 0);
            m_retryInfo.gachaId = (gachaId != null ? Convert.ToUInt32(gachaId) : 0U);

            // Each value under "result" is read as a list, and every list is flattened into one
            // list in dictionary order. Items are converted to text and then parsed, so a number 5
            // and a string "5" both become 5.
            Dictionary<string, object> dict = result as Dictionary<string, object>;
            foreach (var row in dict)
            {
                var list = row.Value as IList;
                foreach (var data in list)
                {
                    string revData = data + string.Empty;
                    m_retryInfo.result.Add(uint.Parse(revData));
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Creates the result list on first use, then empties it and resets the id and running flag.
    /// </summary>
    public void ClearRetryData()
    {
        m_retryInfo.gachaId = 0;
        if (m_retryInfo.result == null)
        {
            m_retryInfo.result = new List<uint>();
        }
        m_retryInfo.result.Clear();
        m_retryInfo.isRunning = false;
    }

    public uint GetGachaId()
    {
        if (m_retryInfo == null)
        {
            return 0;
        }
        return m_retryInfo.gachaId;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void Exit()
    {

    }
}
