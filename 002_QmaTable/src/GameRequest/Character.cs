/*
 * Queues the character commands: equipping a weapon and four fragment slots, setting avatar parts,
 * placing a character in the deck, and marking a scenario read or requesting its reward. Each
 * method converts its arguments into a "params" table, casting QmaEnums.CharaId to int. It sends
 * the command through QmaRequest.PushRequest with the caller's delegates untouched.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // キャラクター情報関連処理
    ///////////////////////////////////////////////////////
    public static class Character
    {
        /// <summary>
        /// キャラクターの武器やかけらの装備設定.
        /// </summary>
        public static void Equip(QmaEnums.CharaId _charaId, ulong _weaponSerial, ulong _fragmentsSerial1, ulong _fragmentsSerial2, ulong _fragmentsSerial3, ulong _fragmentsSerial4, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // True for all character requests and passed to PushRequest unchanged.
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The enum is cast to int, so the table holds its numeric value rather than the enum
            // type.
            parameter["chara_id"] = (int)_charaId;
            // The weapon serial and the four fragment serials are each sent under their own key;
            // every slot is sent on every call, so the caller must supply all five.
            parameter["weapon"] = _weaponSerial;
            parameter["fragments1"] = _fragmentsSerial1;
            parameter["fragments2"] = _fragmentsSerial2;
            parameter["fragments3"] = _fragmentsSerial3;
            parameter["fragments4"] = _fragmentsSerial4;

            request["command_name"] = "character.Equip";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// アバター設定.
        /// </summary>
        public static void SetAvatar(QmaEnums.CharaId _charaId, System.Collections.Generic.List<int> _setPos, System.Collections.Generic.List<uint> _avatarId, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["chara_id"] = (int)_charaId;
            // Both lists are put into the table by reference rather than copied, and their lengths
            // are not checked against each other here.
            parameter["set_pos"] = _setPos;
            parameter["avatar_id"] = _avatarId;

            request["command_name"] = "character.SetAvatar";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// キャラクター設定.
        /// </summary>
        public static void SetDeck(QmaEnums.CharaId _charaId, int _setPos, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // SetDeck uses the key set_chara_id rather than chara_id, unlike Equip and SetAvatar.
            parameter["set_chara_id"] = (int)_charaId;
            // The position is an int sent as is; no range is checked here.
            parameter["set_pos"] = _setPos;

            request["command_name"] = "character.SetDeck";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }
        
        /// <summary>
        /// シナリオの既読登録.
        /// </summary>
        public static void ReadScenario(uint _scenario_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // ReadScenario and GetScenarioReward send the same single scenario_id field and differ
            // only in command name.
            parameter["scenario_id"] = _scenario_id;

            request["command_name"] = "character.ReadScenario";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// シナリオ報酬を受け取る.
        /// </summary>
        public static void GetScenarioReward(uint _scenario_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["scenario_id"] = _scenario_id;

            request["command_name"] = "character.GetScenarioReward";
            // The reward response goes straight to _func; nothing is cached here.
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }
    }
}
