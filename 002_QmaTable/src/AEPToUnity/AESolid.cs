/*
 * Solid color layer drawn with a RawImage. Reset adds the RawImage after the base layout setup,
 * and SetColor tints it.
 */
using UnityEngine.UI;
using UnityEngine;

namespace AEPToUnity
{
    public class AESolid: AELayer
    {
        RawImage rawImage;

        private AESolid()
        {
            type = Types.LayerType.Solid;
        }

        public static AESolid Create(string name)
        {
            var g = new GameObject(name);
            var e = g.AddComponent<AESolid>();

            return e;
        }

        public override void Reset()
        {
            base.Reset();

            // For Editor
            if (null == this.gameObject.GetComponent<AESolid>())
            {
                this.gameObject.AddComponent<AESolid>();
            }

            rawImage = this.gameObject.AddComponent<RawImage>();
        }

        public void SetColor(Color color)
        {
            // rawImage is assigned only in Reset, so SetColor depends on Reset having run.
            rawImage.color = color;
        }
    }
}
