/*
 * The UI root: one screen-wide overlay canvas, made on first use and kept across scenes, under
 * which the modules' windows are made.
 */
using UnityEngine;

namespace CyriBex.Core
{
    public static class Root
    {
        private static Transform _transform;

        public static Transform Transform
        {
            get
            {
                if (_transform == null)
                {
                    GameObject root = new GameObject("CyriBex UI", typeof(RectTransform), typeof(Canvas));
                    root.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                    Object.DontDestroyOnLoad(root);
                    _transform = root.transform;
                }
                return _transform;
            }
        }
    }
}
