/*
 * Builds the slash-separated path from baseObject down to targetObject, leaving out the base's own
 * name. A base with child A and grandchild B, targeting B, gives A/B. Returns null when the base
 * is not an ancestor.
 */
using UnityEngine;

namespace AEPToUnity.AEUtil
{
    public class Path
    {
        public static string GetHierarcyPath(GameObject baseObject, GameObject targetObject)
        {
            string r = targetObject.name;

            var parent = targetObject.transform.parent;
            while (parent != baseObject.transform)
            {
                if (null == parent)
                {
                    r = null;
                    break;
                }

                r = parent.name + "/" + r;

                parent = parent.parent;
            }

            return r;
        }
    }
}
