/*
 * Builds the tutorial.SetStep and tutorial.Skip commands and queues each encrypted through
 * QmaRequest with the caller's callbacks; Skip sends an empty params table.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;

namespace GameRequest{
    public static class Tutorial{

        //チュートリアルのステップを変更する
        public static void SetStep(QmaEnums.TutorialStep _step, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The enum goes out as its underlying int, so renumbering QmaEnums.TutorialStep
            // changes the value the server receives.
            paramHash["step"] = (int)_step;

            jsonHash["command_name"] = "tutorial.SetStep";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }

        //チュートリアルを終了(スキップ)する
        public static void Skip(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;
            
            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();
            
            // No step is sent; the command name alone carries the request.
            jsonHash["command_name"] = "tutorial.Skip";
            jsonHash["params"] = paramHash;
            
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }

    }
}
