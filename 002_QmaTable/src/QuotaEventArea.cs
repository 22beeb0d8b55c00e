/*
 * Sets up the event area for a quota under a holder object. It activates the child named Quota
 * plus the quota number. Then, for each area from 1 to quota, it places four copies of the given
 * prop at named positions and collects four safety-position transforms. Both lists hold one
 * four-element array per area, so list index i refers to the objects named with i + 1. Every named
 * child must exist, because Transform.Find returns null otherwise and the next access throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuotaEventArea
{
    private int _quota;

    private struct ObjectNameFormat
    {
        public static string Quota = "Quota{0}";
        public static string PropArea = "Prop{0}";
        public static string SafetyArea = "Safety{0}";
        public static string PropPosition = "prop{0}_position{1}";
        public static string SafetyPosition = "safety{0}_position{1}";
    }

    public GameObject _eventAreaParent;
    public List<GameObject[]> _propAreas = new List<GameObject[]>();
    public List<Transform[]> _safetyAreas = new List<Transform[]>();

    public QuotaEventArea(GameObject holder, int quota, EventAreaProp obj)
    {
        _quota = quota;

        var objectName = string.Format(ObjectNameFormat.Quota, _quota);
		var quotaArea = holder.transform.Find(objectName);
        quotaArea.gameObject.SetActive(true);

        _eventAreaParent = quotaArea.gameObject;

        CreatePropAreaData(quotaArea, obj);
        CreateSafetyAreaData(quotaArea);
    }

    private void CreatePropAreaData(Transform parent, EventAreaProp obj)
    {
        // Maps position slot j to the animation target of unit j + 1, so the prop at
        // prop2_position3 targets Unit3.
        var unitTarget = new Dictionary<int, AnimationEventPropBehavior.Target>()
        {
            {0, AnimationEventPropBehavior.Target.Unit1},
            {1, AnimationEventPropBehavior.Target.Unit2},
            {2, AnimationEventPropBehavior.Target.Unit3},
            {3, AnimationEventPropBehavior.Target.Unit4},
        };

        for (int i = 0; i < _quota; i++)
        {
            var objectName = string.Format(ObjectNameFormat.PropArea, i + 1);
            var propArea = parent.Find(objectName);

            GameObject[] props = new GameObject[4];
            for (int j = 0; j < 4; j++)
            {
                var posName = string.Format(ObjectNameFormat.PropPosition, i + 1, j + 1);
                var pos = propArea.Find(posName);

                // Each copy is parented under its position transform and given a zero local
                // position, so it sits exactly on that point.
                var prop = GameObject.Instantiate<EventAreaProp>(obj);
                prop.gameObject.SetActive(true);
                prop.transform.parent = pos.transform;
                prop.transform.localPosition = Vector3.zero;
                prop.SetCallback(null, "success");

                var animEvent = prop.gameObject.GetComponent<AnimationEventPropBehavior>();
                animEvent.target = unitTarget[j];

                props[j] = prop.gameObject;
            }

            _propAreas.Add(props);
        }
    }

    private void CreateSafetyAreaData(Transform parent)
    {
        for (int i = 0; i < _quota; i++)
        {
            var objectName = string.Format(ObjectNameFormat.SafetyArea, i + 1);
            var safetyArea = parent.Find(objectName);

            Transform[] safeties = new Transform[4];
            for (int j = 0; j < 4; j++)
            {
                var posName = string.Format(ObjectNameFormat.SafetyPosition, i + 1, j + 1);
                var pos = safetyArea.Find(posName);

                // Only the position transforms are stored, and nothing is instantiated for safety
                // areas.
                safeties[j] = pos;
            }

            _safetyAreas.Add(safeties);
        }
    }
}
