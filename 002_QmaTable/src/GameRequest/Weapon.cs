/*
 * Builds the weapon commands for compositing, selling, changing the lock, setting and unsetting a
 * crystal, and adding a skill. Each is queued encrypted through QmaRequest with the caller's
 * callbacks. Serial ids are ulong and are stored without conversion, and the two list-taking
 * commands place the List<ulong> itself into params.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GameRequest {
	public static class Weapon{
		// 武器(装備品)合成
		public static void Composite(ulong base_serial_id, List<ulong> sozai_serial_id_list, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();

			paramHash["base_serial_id"] = base_serial_id;
			// The material list is sent under the key erase_serial_id, not under a name matching
			// the parameter.
			paramHash["erase_serial_id"] = sozai_serial_id_list;
			
			jsonHash["command_name"] = "weapon.Composite";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		// 武器(装備品)売却
		public static void Sell(List<ulong> serial_id_list, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			// The whole list goes under serial_id, the same key ChangeLock uses for a single id.
			paramHash["serial_id"] = serial_id_list;
			
			jsonHash["command_name"] = "weapon.Sell";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		// 武器ロック状態変更
		public static void ChangeLock(ulong serial_id, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();

			paramHash["serial_id"] = serial_id;
			
			jsonHash["command_name"] = "weapon.ChangeLock";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		// 魔道院IDセット
		public static void SetCrystal(ulong weapon_serial_id, ulong madouin_id, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			paramHash["serial_id"] = weapon_serial_id;
			// madouin_id is sent under the key crystal_id.
			paramHash["crystal_id"] = madouin_id;
			
			jsonHash["command_name"] = "weapon.SetCrystal";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		// 魔道院解除
		public static void UnsetCrystal(ulong weapon_serial_id, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			// Only the weapon serial is sent; no crystal id is included.
			paramHash["serial_id"] = weapon_serial_id;
			
			jsonHash["command_name"] = "weapon.UnsetCrystal";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		// 魔道院発動
		public static void AddSkill(int pos, ulong weapon_serial, ulong fragments_serial, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();

			// pos is the only int here; the two serials stay ulong and are sent as weapon_serial
			// and fragments_serial.
			paramHash["pos"] = pos;
			paramHash["weapon_serial"] = weapon_serial;
			paramHash["fragments_serial"] = fragments_serial;
			
			jsonHash["command_name"] = "weapon.AddSkill";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
	}
}
