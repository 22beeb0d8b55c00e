/*
 * Root container for imported compositions. Create builds a world-space Canvas object that carries
 * the stage, and compositions are kept as its direct children. Lookups walk those children by
 * GameObject name, DuplicateComposition clones a named composition under another parent, and
 * DestroyComposition removes one by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AEPToUnity
{
    public class AEStage : MonoBehaviour
    {
        public static AEStage Create()
        {
            GameObject g = new GameObject();

            var s = g.AddComponent<AEStage>();

            var canvas = g.AddComponent<Canvas>();
            // textureModeやcompositionの親エレメントRectTransformのanchorMinが正しく反映されない
            // AnimatorのcullingModeをAnimatorCullingMode.AlwaysAnimateにするか
            // UnityEngine.UI.Canvas.renderModeをCanvasType.WorldSpaceにすると正しく動く
            canvas.renderMode = RenderMode.WorldSpace;

            return s;
        }

        public void AddComposition(AEComposition conposition)
        {
            // Each added composition becomes the first sibling, so the newest one sits first in
            // the hierarchy.
            conposition.SetParent(this.gameObject);
            conposition.transform.SetAsFirstSibling();
        }

        public AEComposition GetComposition(string name)
        {
            // A linear search over direct children that returns the first composition whose
            // GameObject name matches, or null when none does.
            foreach (Transform child in this.gameObject.transform)
            {
                GameObject c = child.gameObject;
                var composition = c.GetComponent<AEComposition>();
                if (null == composition)
                {
                    continue;
                }
                else
                {
                    if (name == composition.name)
                    {
                        return composition;
                    }
                }
            }

            return null;
        }

        public List<AEComposition> GetCompositions()
        {
            List<AEComposition> ret = new List<AEComposition>();

            foreach (Transform child in this.gameObject.transform)
            {
                GameObject c = child.gameObject;
                var composition = c.GetComponent<AEComposition>();
                if (composition != null)
                {
                    ret.Add(composition);
                }
            }

            // Reversing undoes the first-sibling insertion and gives insertion order. Adding A and
            // then B leaves the children as B, A, and this returns A, B.
            ret.Reverse();

            return ret;
        }

        public AEComposition DuplicateComposition(string name, GameObject parent)
        {
            // Strips the first parenthesised number so the lookup uses the base name; for example,
            // Comp(3) becomes Comp.
            string orgName = AEUtil.Misc.RemoveLayerIdFromName(name);

            AEComposition comp = GetComposition(orgName);
            if (null == comp)
            {
                Debug.Log("DuplicateComposition に失敗 " + name);
                return null;
            }

            GameObject go1 = comp.gameObject;
            GameObject go2 = GameObject.Instantiate(go1);
            AEComposition comp2 = go2.GetComponent<AEComposition>();

            // The clone starts at the scene root. Reparenting it with local values kept and then
            // copying the original's local transform places it relative to the new parent the way
            // the original sits relative to its own parent.
            comp2.SetParent(parent);

            var r1 = go1.GetComponent<RectTransform>();
            var r2 = go2.GetComponent<RectTransform>();

            r2.transform.localPosition = r1.transform.localPosition;
            r2.transform.localRotation = r1.transform.localRotation;
            r2.transform.localScale = r1.transform.localScale;

            return go2.GetComponent<AEComposition>();
        }

        public void DestroyComposition(GameObject go)
        {
            // Only a direct child of the stage with the same name is found. DestroyImmediate
            // removes it at once rather than at the end of the frame.
            AEComposition target = GetComposition(go.name);
            if (null == target)
            {
                return;
            }

            GameObject.DestroyImmediate(target.gameObject);
        }
    }
}
