/*
 * Bitmap layer drawn with a UI Image. Create makes a new GameObject holding the component, Reset
 * adds and configures the Image on top of the base layer setup, and the setters then act on that
 * Image and the RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AEPToUnity
{
    public class AEBitmap : AELayer
    {
        public AEBitmap()
        {
            type = Types.LayerType.Bitmap;
        }

        public static AEBitmap Create(string name)
        {
            var g = new GameObject(name);
            var e = g.AddComponent<AEBitmap>();
            return e;
        }

        public override void Reset()
        {
            // Reset is the Unity message the editor sends when the component is added or reset.
            // SetSprite and SetMaterial read the Image that is added here.
            var image = this.gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            image.preserveAspect = true;
            image.SetNativeSize();

            base.Reset();
        }

        public override void SetPivot(Vector2 pivot)
        {
            RectTransform r = this.gameObject.GetComponent<RectTransform>();
            r.pivot = pivot;
        }

        public void SetSprite(Sprite sprite)
        {
            Image i = this.gameObject.GetComponent<Image>();

            i.sprite = sprite;
        }

        public void SetMaterial(Material material)
        {
            Image i = this.gameObject.GetComponent<Image>();
            i.material = material;
        }
    }
}
