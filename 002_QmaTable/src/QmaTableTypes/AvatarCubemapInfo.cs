/*
 * Holds one cubemap table row: the color substring looked for in texture names, the cubemap name,
 * and the loaded Cubemap.
 */
namespace QmaTableTypes {
    internal struct AvatarCubemapInfo {
        public string color;
        public string cube;
        public UnityEngine.Cubemap cubeMap;

        public AvatarCubemapInfo(string _color, string _cube, UnityEngine.Cubemap _cubeMap) {
            color = _color;
            cube = _cube;
            cubeMap = _cubeMap;
        }
    }
}
