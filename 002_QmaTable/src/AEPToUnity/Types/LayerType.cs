/*
 * Lists the three layer kinds, numbered from zero: composition, bitmap and solid.
 */
using UnityEngine;
using AEPToUnity;
using AEPToUnity.Types;

namespace AEPToUnity.Types{
	public enum LayerType{
		Composition = 0,
		Bitmap,
		Solid, 
	}

}
